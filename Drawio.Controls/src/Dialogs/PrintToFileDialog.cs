/*
 * Lets the user save the drawbox's render canvas as a JPEG, PNG or BMP file in a chosen folder.
 * The bindable properties raise PropertyChanged, but the window only becomes its own DataContext
 * once Page is first assigned. Saving joins the folder, the filename and the lowercased format
 * into a path, and asks before overwriting an existing file. It then sets the canvas to an
 * identity scale and renders it at the page size on a white background. Afterwards it restores the
 * canvas and makes the drawbox's scroll viewer run a layout pass again.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Drawio.Dialogs
{
    /// <summary>
    /// Interaction logic for PrintToFileDialog.xaml
    /// </summary>
    public partial class PrintToFileDialog : Window, INotifyPropertyChanged
    {
        private Drawbox _drawbox;
        private Page _page;
        private string _path;
        private string _filename;
        private string _selectedFormat;
        private Canvas _srcCanvas;

        public event PropertyChangedEventHandler PropertyChanged;
        public PrintToFileDialog(Drawbox drawbox)
        {
            InitializeComponent();
            _drawbox = drawbox;
            // The canvas is taken from the drawbox once, here, and every later save renders this
            // same instance.
            _srcCanvas = _drawbox.RenderCanvas;

            this.Title = Drawio.Culture.Strings.SavePageImageTitle;

            Formats = new ObservableCollection<string> { "JPEG", "PNG", "BMP" };
            // The first entry, "JPEG", is the default format when the dialog opens.
            SelectedFormat = Formats[0];
        }

        public ObservableCollection<string> Formats { get; set; }

        public string SelectedFormat
        {
            get { return _selectedFormat; }
            set
            {
                _selectedFormat = value;
                NotifyPropertyChanged();
            }
        }

        public string Filename
        {
            get { return _filename; }
            set
            {
                _filename = value;
                NotifyPropertyChanged();
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                NotifyPropertyChanged();
            }
        }


        public Page Page
        {
            get { return _page; }
            set
            {
                // Only the first non-null assignment is kept, and later assignments are ignored.
                // Setting DataContext here means the XAML bindings stay inactive until a page is
                // supplied.
                if (_page == null && value != null)
                {
                    _page = value;

                    this.DataContext = this;
                }
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }

        void SaveAsImage(Canvas canvas, string path)
        {
            var oldBackground = canvas.Background;
            // The background is made white for the capture, so areas with no fill render as white
            // instead of transparent. JPEG and BMP cannot store transparency.
            canvas.Background = Brushes.White;

            // The bitmap takes its size from the page at 96 DPI, so one device-independent unit
            // becomes one pixel. For example, an 800 by 600 page gives an 800 by 600 image.
            RenderTargetBitmap bmp = new RenderTargetBitmap(_page.Width, _page.Height, 96.0, 96.0, PixelFormats.Pbgra32);
            canvas.Measure(new Size((int)canvas.Width, (int)canvas.Height));
            canvas.Arrange(new System.Windows.Rect(new Size((int)canvas.Width, (int)canvas.Height)));
            bmp.Render(canvas);

            BitmapEncoder encoder;

            // Any format other than JPEG or PNG falls through to the BMP encoder.
            if (_selectedFormat == "JPEG")
            {
                encoder = new JpegBitmapEncoder();
            }
            else if (_selectedFormat == "PNG")
            {
                encoder = new PngBitmapEncoder();
            }
            else
            {
                encoder = new BmpBitmapEncoder();
            }

            encoder.Frames.Add(BitmapFrame.Create(bmp));
            // File.Create overwrites an existing file, which is why the caller asks for
            // confirmation first.
            using (var filestream = System.IO.File.Create(path))
            {
                encoder.Save(filestream);
            }

            canvas.Background = oldBackground;

            // add scroll viewer margin to refresh width and height values
            var margin = _drawbox.ScrollViewer.Margin;
            // The margin is set to 20, a layout pass is forced, and the saved margin is put back,
            // so the drawbox refreshes its width and height values.
            _drawbox.ScrollViewer.Margin = new System.Windows.Thickness(20);
            _drawbox.ScrollViewer.UpdateLayout();
            _drawbox.ScrollViewer.Margin = margin;
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // The extension comes from the format name. For example, Filename "page1" with format
            // "PNG" gives "page1.png", which is then joined to the chosen folder.
            var filename = this._filename + "." + this._selectedFormat.ToLower();
            var path = System.IO.Path.Combine(this._path, filename);

            if (File.Exists(path))
            {
                if (MessageBox.Show(String.Format(Drawio.Culture.Strings.FileExists, filename), 
                    Drawio.Culture.Strings.SavePageImageTitle, 
                    MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    // If the user answers No, nothing is written and the dialog stays open.
                    return;
                }
            }

            var oldRenderTransform = _srcCanvas.RenderTransform;
            // The canvas's current transform is swapped for an identity scale during the capture
            // and restored afterwards.
            _srcCanvas.RenderTransform = new ScaleTransform(1, 1);
            SaveAsImage(_srcCanvas, path);
            _srcCanvas.RenderTransform = oldRenderTransform;

            // Setting DialogResult to true closes the dialog and reports success to the code that
            // opened it.
            DialogResult = true;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so each setter notifies for
            // itself.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Prompt a user with a FolderBrowserDialog to browse for a folder.
        /// </summary>
        /// <param name="showNewFolderButton">Whether or not to display the "Make new folder" button.</param>
        /// <param name="selectedPath">The folder selected when the dialog opens.</param>
        /// <param name="caption">The dialog box caption.</param>
        /// <returns>The path that the user selected, or null if the dialog was cancelled.</returns>

        public string GetFolder(bool showNewFolderButton, 
            string selectedPath,
            string caption = "")
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = showNewFolderButton,
                SelectedPath = selectedPath
            };

            // An empty caption leaves the folder dialog's default description in place.
            if (!string.IsNullOrEmpty(caption))
            {
                folderBrowserDialog.Description = caption;
            }

            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return folderBrowserDialog.SelectedPath;
            }
            else
            {
                return null;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var path = GetFolder(true, _path, "");
            if (path == null)
            {
                return;
            }

            // The property setter is used instead of the field so that bound controls show the new
            // folder. Cancelling the browser leaves the previous path unchanged.
            Path = path;
        }
    }
}

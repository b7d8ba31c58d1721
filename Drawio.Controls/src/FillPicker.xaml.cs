/*
 * A WPF control that shows standard and custom color swatches, reflects the editor's fill color
 * and applies a chosen color or alpha back to the editor. Setting Colors rebuilds the standard
 * swatches, and setting Editor fills the custom swatches from the drawing's fills and subscribes
 * to editor events that refresh ActiveBrush. Opening the popup reads the current fill into
 * IsTransparent, SelectedBrush and AlphaValue. The openInitDone flag keeps that sync from pushing
 * a color back to the editor. After that, a swatch click, the transparent panel, SelectedBrush or
 * the alpha command each call ChangeFillColor on the editor.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Drawio
{
    /// <summary>
    /// Interaction logic for FillPicker.xaml
    /// </summary>
    public partial class FillPicker : UserControl, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        const uint TransparentMask = 0xFFFFFF;
        /// <summary>
        /// Selects the alpha byte of a color packed by ColorToUint; popup_Opened uses it to detect
        /// full transparency and to force swatch comparisons to opaque.
        /// </summary>
        const uint AlfaColorMask = 0xFF000000;

        private string[] stdColors = new string[] { };
        public string[] Colors
        {
            get { return stdColors; }
            set
            {
                stdColors = value;
                Brushes.Clear();
                foreach (var color in stdColors)
                {
                    Brushes.Add(new System.Windows.Shapes.Rectangle { Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color)) });
                };
                // Each row holds eight swatches and is 18 px tall (15 + 1 + 2). For example, 40
                // colors give 5 rows and 90 px, and 42 colors also give 90 px because integer
                // division drops the partial row.
                var rowsCount = stdColors.Length / 8;
                ColorsPanelHeight = rowsCount * (15 + 1 + 2);
            }
        }

        /// <summary>
        /// Ninety pixels is the height of five 18 px rows.
        /// </summary>
        double colorsPanelHeight = 90;
        public double ColorsPanelHeight
        {
            get { return colorsPanelHeight; }
            set { colorsPanelHeight = value; OnPropertyChanged("ColorsPanelHeight"); }
        }

        List<string> customColors = new List<string>();

        public ObservableCollection<System.Windows.Shapes.Rectangle> Brushes { get; set; } = new ObservableCollection<System.Windows.Shapes.Rectangle>();
        public ObservableCollection<System.Windows.Shapes.Rectangle> CustomBrushes { get; set; } = new ObservableCollection<System.Windows.Shapes.Rectangle>();

        public FillPicker()
        {
            InitializeComponent();
            DataContext = this;
            // Sixteen white placeholder slots exist so that the Editor setter can overwrite custom
            // colors by index.
            for (int i = 0; i < 16; i++) customColors.Add("#FFFFFFFF");
            foreach(var color in customColors)
            {
                CustomBrushes.Add(new System.Windows.Shapes.Rectangle { Fill = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color)) });
            }
        }


        private DrawingEditor _editor;
        public DrawingEditor Editor
        {
            get { return _editor; }
            set
            {
                _editor = value;
                
                if (_editor != null)
                {
                    activeBrush = new SolidColorBrush(_editor.ActiveFill.Color.ToSys());
                    int i = 0;
                    // Fills whose "#"-prefixed hex string is not in stdColors take custom slots in
                    // order. The first 16 replace placeholders, and later ones are appended and
                    // then assigned at the same index. The match is a plain string comparison, so
                    // the hex format must equal the standard color strings exactly.
                    foreach(var fill in _editor.drawing.Fills)
                    {
                        string clr = "#" + fill.Color.ToHexString();
                        if (!stdColors.Contains(clr))
                        {
                            if (i >= 16)
                            {
                                customColors.Add(clr);
                                CustomBrushes.Add(new System.Windows.Shapes.Rectangle { Fill = new SolidColorBrush(fill.Color.ToSys()) });
                            }
                            customColors[i] = clr;
                            CustomBrushes[i].Fill = new SolidColorBrush(fill.Color.ToSys());
                            i++;
                        }
                    }
                    // Selection changes and fill changes both show the fill of the current
                    // selection, while an active-fill change shows the editor's active fill.
                    _editor.OnSelected += _editor_OnSelected;
                    _editor.OnFillChanged += _editor_OnSelected;
                    _editor.OnActiveFillChanged += _editor_OnActiveFillChange;
                };
            }
        }

        Rectangle selectedBrush;
        public Rectangle SelectedBrush
        {
            get { return selectedBrush; }
            set
            {
                selectedBrush = value;
                OnPropertyChanged("SelectedBrush");
                // popup_Opened clears openInitDone while it syncs, so setting the selection there
                // only updates the binding. A later selection by the user closes the popup and
                // applies the swatch color.
                if (openInitDone)
                {
                    popup.IsOpen = false;
                    var color = (selectedBrush.Fill as SolidColorBrush).Color;
                    _editor.ChangeFillColor(color.ToDrawio());
                }
            }
        }

        bool canChangeColor;
        public bool CanChangeColor
        {
            get { return canChangeColor; }
            set { canChangeColor = value; OnPropertyChanged("CanChangeColor"); }
        }

        byte alphaValue;
        public byte AlphaValue
        {
            get { return alphaValue; }
            set { alphaValue = value; OnPropertyChanged("AlphaValue"); }
        }

        Rectangle selectedCustomBrush;
        public Rectangle SelectedCustomBrush
        {
            get { return selectedCustomBrush; }
            set { selectedCustomBrush = value; OnPropertyChanged("SelectedCustomBrush"); }
        }

        SolidColorBrush activeBrush;
        public SolidColorBrush ActiveBrush
        {
            get { return activeBrush; }
            set { activeBrush = value; OnPropertyChanged("ActiveBrush"); }
        }

        bool isTransparent;
        public bool IsTransparent
        {
            get { return isTransparent; }
            set { if (isTransparent != value) { isTransparent = value; OnPropertyChanged("IsTransparent"); } }
        }


        private void _editor_OnSelected(object sender, EventArgs e)
        {
            ActiveBrush = new SolidColorBrush(_editor.GetActualFill().Color.ToSys());
        }

        private void _editor_OnActiveFillChange(object sender, EventArgs e)
        {
            ActiveBrush = new SolidColorBrush(_editor.ActiveFill.Color.ToSys());
        }

        private void Rectangle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var rect = sender as System.Windows.Shapes.Rectangle;
            var color = (rect.Fill as SolidColorBrush).Color;
            popup.IsOpen = false;

            // ActiveBrush changes at once to the clicked swatch, and the callback then replaces it
            // with the color handed back through ChangeFillColor.
            ActiveBrush = rect.Fill as SolidColorBrush;
            _editor.ChangeFillColor(color.ToDrawio(), c => ActiveBrush = new SolidColorBrush(c.ToSys()));
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Transparent has alpha zero, so this applies a fully transparent fill.
            var color = System.Windows.Media.Colors.Transparent;
            popup.IsOpen = false;
            _editor.ChangeFillColor(color.ToDrawio());
        }

        private uint ColorToUint(Drawio.Media.Color color)
        {
            // Packs the color as 0xAARRGGBB, so A=0x80, R=0x12, G=0x34, B=0x56 gives 0x80123456.
            // When alpha is 0x80 or more the int result is negative, and the uint cast restores
            // the same bit pattern.
            return (uint)(color.A << 24 | color.R << 16 | color.G << 8 | color.B);
        }

        private uint ColorToUint(System.Windows.Media.Color color)
        {
            return (uint)(color.A << 24 | color.R << 16 | color.G << 8 | color.B);
        }

        bool openInitDone = false;
        Fill fill;

        private void popup_Opened(object sender, EventArgs e)
        {
            // The flag is cleared first so that the SelectedBrush assignment below does not call
            // the editor.
            openInitDone = false;

            CanChangeColor = _editor.CanChangeFillColor();

            fill = _editor.GetActualFill();
            // A plain Exception is thrown when there is no actual fill.
            if (fill == null) throw new Exception();

            uint hex = ColorToUint(fill.Color);

            IsTransparent = (hex & AlfaColorMask) == 0;

            // ORing in the alpha mask lets a translucent fill match its opaque swatch; for
            // example, 0x80FF0000 is compared as 0xFFFF0000. If no swatch matches, the result is
            // null.
            SelectedBrush = Brushes.Where(b => ColorToUint((b.Fill as SolidColorBrush).Color).Equals(hex | AlfaColorMask)).FirstOrDefault();

            AlphaValue = fill.Color.A;
            // The alpha at open time is kept so that ApplyAlphaCommand is enabled only after the
            // slider moves away from it.
            initialAlpha = AlphaValue;

            openInitDone = true;
        }

        private void popup_Closed(object sender, EventArgs e)
        {
            
        }


        ICommand currentCommand;
        public ICommand CurrentCommand
        {
            get
            {
                // The command is created once on first access. It applies the active brush color
                // and is enabled only when the editor has selected items; a null Editor makes the
                // check false.
                return currentCommand ??
                  (currentCommand = new RelayCommand(obj =>
                  {
                      Editor.ChangeFillColor(activeBrush.Color.ToDrawio());
                  },
                  (obj) => Editor?.selected.Count > 0));
            }
        }


        ICommand applyAlphaCommand;
        public ICommand ApplyAlphaCommand
        {
            get
            {
                return applyAlphaCommand ??
                  (applyAlphaCommand = new RelayCommand(obj =>
                  {
                      popup.IsOpen = false;
                      // The new color starts from the fill captured when the popup opened, and
                      // only its alpha is replaced by the slider value.
                      var newColor = fill.Color;
                      newColor.A = AlphaValue;
                      Editor.ChangeFillColor(newColor);
                  },
                  (obj) => !(initialAlpha == AlphaValue)));
            }
        }

        private byte initialAlpha;
    }
}

using System.Linq;
using System.Windows;

namespace Drawio
{
    /// <summary>
    /// Edits a page's name, size and the drawing's grid step. Page fills the fields; after
    /// ShowDialog returns true, PageName, PageWidth, PageHeight and SelectedGridStep hold the
    /// checked values.
    /// </summary>
    public partial class PagePropertiesDialog : Window
    {
        /// <summary>
        /// The grid steps offered for a new document.
        /// </summary>
        private static readonly int[] GridSteps = { 4, 6, 8, 10, 12, 14, 16, 18, 20 };

        private const int MinSize = 10;
        private const int MaxSize = 5000;

        private Page page;

        public PagePropertiesDialog()
        {
            InitializeComponent();
        }

        public Page Page
        {
            get => page;
            set
            {
                page = value;
                nameBox.Text = page.Name;
                widthBox.Text = page.Width.ToString();
                heightBox.Text = page.Height.ToString();
                // A step from an older document stays on offer.
                var step = page.Drawing.GridStep;
                gridStepBox.ItemsSource = GridSteps.Contains(step) ? GridSteps : GridSteps.Append(step).OrderBy(s => s).ToArray();
                gridStepBox.SelectedItem = step;
            }
        }

        public string PageName { get; private set; }
        public int PageWidth { get; private set; }
        public int PageHeight { get; private set; }
        public int SelectedGridStep { get; private set; }

        /// <summary>
        /// Text that is not a number counts as 0. The page may not shrink past its shapes.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            int.TryParse(widthBox.Text, out int width);
            int.TryParse(heightBox.Text, out int height);

            string message = null;
            if (width < MinSize)
                message = Culture.Strings.PageWidthLessMessage;
            else if (width > MaxSize)
                message = Culture.Strings.PageWidthMoreMessage;
            else if (height < MinSize)
                message = Culture.Strings.PageHeightLessMessage;
            else if (height > MaxSize)
                message = Culture.Strings.PageHeightMoreMessage;
            else if (!page.CheckSize(width, height))
                message = Culture.Strings.ExistsGraphicsObjectsMessage;

            if (message != null)
            {
                MessageBox.Show(this, message, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            PageName = nameBox.Text;
            PageWidth = width;
            PageHeight = height;
            SelectedGridStep = (int)gridStepBox.SelectedItem;
            DialogResult = true;
        }
    }
}

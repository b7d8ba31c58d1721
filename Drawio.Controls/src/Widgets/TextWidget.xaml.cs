/*
 * User control that binds its XAML to itself and exposes a background brush, text and font size,
 * each setter raising PropertyChanged so bound elements refresh.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Drawio.Widgets
{
    /// <summary>
    /// TextWidget.xaml etkileşim mantığı
    /// </summary>
    public partial class TextWidget : UserControl, INotifyPropertyChanged
    {
        private Brush bck = new SolidColorBrush(System.Windows.Media.Colors.AliceBlue);
        private string textContent = "55.55";
        private double fntSize;



        public TextWidget()
        {
            InitializeComponent();
            // Setting DataContext to the control itself lets the XAML bind directly to Bck,
            // TextContent and FntSize.
            DataContext = this;
        }
        public Brush Bck { get { return bck; } set { bck = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Bck))); } }
        public string TextContent { get { return textContent; } set { textContent = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextContent))); } }
        /// <summary>
        /// Each setter raises the event even when the new value equals the old one.
        /// </summary>
        public double FntSize { get { return fntSize; } set { fntSize = value; this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FntSize))); } }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

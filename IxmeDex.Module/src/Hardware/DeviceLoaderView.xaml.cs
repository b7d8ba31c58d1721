using System.Windows.Controls;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Логика взаимодействия для DeviceLoaderView.xaml
    /// </summary>
    public partial class DeviceLoaderView : UserControl
    {
        public DeviceLoaderView()
        {
            InitializeComponent();
        }
    }
}

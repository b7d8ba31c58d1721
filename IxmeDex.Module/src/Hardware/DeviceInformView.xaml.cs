using System.Windows.Controls;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Логика взаимодействия для DeviceInformView.xaml
    /// </summary>
    public partial class DeviceInformView : UserControl
    {
        public DeviceInformView()
        {
            InitializeComponent();
        }
    }
}

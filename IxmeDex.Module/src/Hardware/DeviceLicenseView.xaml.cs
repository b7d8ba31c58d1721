using System.Windows.Controls;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Логика взаимодействия для DeviceLicenseView.xaml
    /// </summary>
    public partial class DeviceLicenseView : UserControl
    {
        public DeviceLicenseView()
        {
            InitializeComponent();
        }
    }
}

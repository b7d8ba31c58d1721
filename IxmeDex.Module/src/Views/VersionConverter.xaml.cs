using System.Windows;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для VersionConverter.xaml
    /// </summary>
    public partial class VersionConverter : Window
    {
        public VersionConverter()
        {
            InitializeComponent();
        }
    }
}

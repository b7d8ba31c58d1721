using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для HomeNewView.xaml
    /// </summary>
    public partial class HomeNewView : UserControl
    {
        public HomeNewView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для HomeInfoView.xaml
    /// </summary>
    public partial class HomeInfoView : UserControl
    {
        public HomeInfoView()
        {
            InitializeComponent();
        }
    }
}

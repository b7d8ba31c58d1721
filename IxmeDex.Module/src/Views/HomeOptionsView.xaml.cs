using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для HomeOptionsView.xaml
    /// </summary>
    public partial class HomeOptionsView : UserControl
    {
        public HomeOptionsView()
        {
            InitializeComponent();
        }
    }
}

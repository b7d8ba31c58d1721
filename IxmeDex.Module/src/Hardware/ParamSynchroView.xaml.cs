using System.Windows;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Логика взаимодействия для ParamSynchroView.xaml
    /// </summary>
    public partial class ParamSynchroView : Window
    {
        public ParamSynchroView()
        {
            InitializeComponent();
        }
    }
}

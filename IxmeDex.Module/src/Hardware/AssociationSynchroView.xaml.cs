using System.Windows;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Логика взаимодействия для AssociationSynchroView.xaml
    /// </summary>
    public partial class AssociationSynchroView : Window
    {
        public AssociationSynchroView()
        {
            InitializeComponent();
        }
    }
}

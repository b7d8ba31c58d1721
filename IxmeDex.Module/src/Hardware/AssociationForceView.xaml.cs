using System.Windows;

namespace IxmeDex.Hardware
{
    /// <summary>
    /// Логика взаимодействия для AssociationForceView.xaml
    /// </summary>
    public partial class AssociationForceView : Window
    {
        public AssociationForceView()
        {
            InitializeComponent();
        }
    }
}

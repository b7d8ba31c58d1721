/*
 * Properties panel for IView: the title is the localized properties string, the body is the
 * control itself, and Visible starts as true.
 */
using IxmeDex.Culture;
using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для UnitView.xaml
    /// </summary>
    public partial class UnitView : UserControl, IView
    {
        public UnitView()
        {
            InitializeComponent();
        }

        public string Title => Strings.PropertiesTitleWindow;

        public object Body => this;

        public bool Visible { get; set; } = true;
    }
}

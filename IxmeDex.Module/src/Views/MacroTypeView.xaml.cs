/*
 * Macro templates panel for IView that gives the localized templates title, itself as the body,
 * and a Visible flag that starts as true.
 */
using IxmeDex.Culture;
using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для MacroTypeView.xaml
    /// </summary>
    public partial class MacroTypeView : UserControl, IView
    {
        public MacroTypeView()
        {
            InitializeComponent();
        }

        public string Title => Strings.MacroTemplatesTitleWindow;

        public object Body => this;

        public bool Visible { get; set; } = true;
    }
}

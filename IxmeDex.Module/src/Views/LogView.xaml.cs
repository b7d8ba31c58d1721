/*
 * Log panel exposed through IView: its title comes from the localized string resources, its body
 * is the control itself, and Visible starts as true.
 */
using IxmeDex.Culture;
using System.Windows.Controls;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для LogView.xaml
    /// </summary>
    public partial class LogView : UserControl, IView
    {
        public LogView()
        {
            InitializeComponent();
        }

        public string Title => Strings.LogTitleWindow;

        public object Body => this;

        public bool Visible { get; set; } = true;
    }
}

using System.Windows;

namespace IxmeDex
{
    /// <summary>
    /// Окно "О программе"
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}

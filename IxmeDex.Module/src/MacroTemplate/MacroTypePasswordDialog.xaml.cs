using System.Windows;

namespace IxmeDex.MacroTemplate
{
    /// <summary>
    /// Логика взаимодействия для MacroTypePasswordDialog.xaml
    /// </summary>
    public partial class MacroTypePasswordDialog : Window
    {
        public MacroTypePasswordDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Передает введенный пароль модели представления; проверяет его вызывающий код
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as MacroTypePasswordViewModel).Password = passBox.Password;

            // Setting DialogResult closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}

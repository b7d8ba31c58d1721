/*
 * Code-behind for a window that asks for a new password twice. On click it first checks that both
 * boxes match, then that the password is not empty, and reports either error through the dialog
 * service. Only when both checks pass does it store the password in the DataContext, which must be
 * a MacroTypePasswordViewModel, and close with DialogResult true.
 */
using IxmeDex.Core;
using IxmeDex.Culture;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxmeDex.MacroTemplate
{
    /// <summary>
    /// Логика взаимодействия для MacroTypeNewPasswordDialog.xaml
    /// </summary>
    public partial class MacroTypeNewPasswordDialog : Window
    {
        readonly IDialogService dialogService;

        public MacroTypeNewPasswordDialog(IDialogService dialogService)
        {
            this.dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The mismatch check comes first, so two empty boxes pass it and are caught by the
            // empty check.
            if (!passBox.Password.Equals(passDblBox.Password))
            {
                dialogService.ShowMessage(Strings.MacroDocNewPasswordError, ShowBoxButton.OK, ShowBoxImage.Error);
            }
            else if (passBox.Password.Equals(string.Empty))
            {
                dialogService.ShowMessage(Strings.MacroDocNullPasswordError, ShowBoxButton.OK, ShowBoxImage.Error);
            }
            else
            {
                (DataContext as MacroTypePasswordViewModel).Password = passBox.Password;

                // Setting DialogResult closes a window that was opened with ShowDialog.
                DialogResult = true;
            }
        }
    }
}

/*
 * Wraps the Windows Forms open, folder and save dialogs and the WPF message box behind
 * IDialogService. Each picker returns the chosen path, or null when the user dismisses the dialog
 * without OK. The window passed to the constructor is kept as Owner and is used only as the owner
 * of message boxes. Every message box shows the application name as its title.
 */
using IxmeDex.Core;
using System.ComponentModel;
using System.IO;
using System.Windows;

namespace IxmeDex
{
    public class DialogService : IDialogService
    {
        readonly string _appName;
        public DialogService(Window mainWindow, string appName)
        {
            Owner = mainWindow;
            _appName = appName;
        }
        public object Owner { get; }

        public string GetFile(string defaultFileName, string filter, string caption = "")
        {
            System.Windows.Forms.OpenFileDialog dialog;
            // Both branches build the same single-file dialog. A non-empty default is split so the
            // dialog opens in its folder with its name prefilled; for example, "C:\data\a.xml"
            // gives the folder "C:\data" and the name "a.xml".
            if (string.IsNullOrEmpty(defaultFileName))
            {
                dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.Multiselect = false;
                dialog.Filter = filter;
            }
            else
            {
                dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.InitialDirectory = Path.GetDirectoryName(defaultFileName);
                dialog.FileName = Path.GetFileName(defaultFileName);
                dialog.Multiselect = false;
                dialog.Filter = filter;
            }
            // An empty caption leaves the dialog's own default title.
            if (!string.IsNullOrEmpty(caption))
            {
                dialog.Title = caption;
            }
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.FileName;
            }
            return null;
        }

        public string GetFolder(bool showNewFolderButton, string selectedPath, string caption = "")
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = showNewFolderButton,
                SelectedPath = selectedPath
            };
            if (!string.IsNullOrEmpty(caption))
            {
                dialog.Description = caption;
            }
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                return dialog.SelectedPath;
            }
            return null;
        }

        /// <summary>
        /// The path argument is passed by reference and receives the folder of the chosen file, but
        /// only on OK. OverwritePrompt is off, so any check against existing files is left to the
        /// validate callback.
        /// </summary>
        public string SaveFile(ref string path, string defaultFileName, string filter, FileIsValid validate, string caption = "")
        {
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog()
            {
                FileName = defaultFileName,
                OverwritePrompt = false
            };

            if (!string.IsNullOrEmpty(caption))
            {
                dialog.Title = caption;
            }

            // FileOk fires before the dialog closes. Setting Cancel when validate returns false
            // keeps the dialog open, so the user must pick an accepted name or cancel.
            dialog.FileOk += (object s, CancelEventArgs e) => { e.Cancel = !validate(dialog.FileNames[0]); };

            dialog.Filter = filter;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                path = Path.GetDirectoryName(dialog.FileNames[0]);
                return dialog.FileName;
            }
            else return null;
        }

        public ShowMessageResult ShowMessage(string message, ShowBoxButton button, ShowBoxImage icon)
        {
            // The casts map the module's button, image and result enums onto the WPF ones by
            // numeric value, so their values must match one to one.
            return (ShowMessageResult)MessageBox.Show(Owner as Window, message, _appName, (MessageBoxButton)button, (MessageBoxImage)icon);
        }
    }
}

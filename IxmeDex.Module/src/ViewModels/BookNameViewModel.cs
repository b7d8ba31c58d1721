/*
 * Dialog view model with an editable Name and an OK command. The command is built once. It can run
 * only while the injected validate delegate accepts the current Name, and running it raises
 * OnCloseWindow so the view can close itself.
 */
using System;

namespace IxmeDex.ViewModels
{
    public class BookNameViewModel : ViewModel
    {
        /// <summary>
        /// Событие закрытия окна диалога
        /// </summary>
        public event EventHandler OnCloseWindow;

        /// <summary>
        /// Строка билета
        /// </summary>
        private string name;


        private readonly ValidateBookName validate;

        private readonly ICommandCreator commander;

        /// <summary>
        /// Строка билета
        /// </summary>
        public string Name
        {
            get => this.name;
            set
            {
                this.name = value;
                // Raises the notification even when the value is unchanged. The OK command's check
                // reads Name through validate.
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="validate"></param>
        /// <param name="commander"></param>
        public BookNameViewModel(ValidateBookName validate, ICommandCreator commander)
        {
            // Both dependencies are required; a null makes construction fail at once.
            this.validate = validate ?? throw new ArgumentNullException(nameof(validate));
            this.commander = commander ?? throw new ArgumentNullException(nameof(commander));

        }

        private System.Windows.Input.ICommand okCommand;

        public System.Windows.Input.ICommand OkCommand

        {
            // The command is made on first read and cached in okCommand. Its second lambda
            // re-checks the current Name through validate each time it is queried.
            get => okCommand ?? (okCommand = commander.MakeCommand(
            obj =>
            {
                // Invoke is called directly, so a handler must be attached to OnCloseWindow before
                // the command runs.
                OnCloseWindow.Invoke(this, new EventArgs());
            }, p => validate(Name)));
        }
    }
}

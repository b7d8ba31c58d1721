/*
 * Wraps an action and an optional predicate as an ICommand; with no predicate, CanExecute is
 * always true, and WPF asks again whenever CommandManager raises RequerySuggested.
 */
using System;
using System.Windows.Input;

namespace Drawio
{
    /// <summary>
    /// A command made of two delegates, for the pickers' buttons.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action<object> execute;
        private readonly Func<object, bool> canExecute;

        /// <summary>
        /// Handlers join the static CommandManager.RequerySuggested event, so this command never
        /// raises the event itself; WPF decides when to re-query.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute(parameter);
        }
    }
}

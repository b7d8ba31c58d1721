/*
 * Hands out RelayCommand instances through ICommandCreator, passing both delegates on unchanged.
 */
using IxmeDex.ViewModels;
using System;
using System.Windows.Input;

namespace IxmeDex.Helpers
{
    class CommandCreator : ICommandCreator
    {
        public ICommand MakeCommand(Action<object> execute, Func<object, bool> canExecute = null)
        {
            return new RelayCommand(execute, canExecute);
        }
    }
}

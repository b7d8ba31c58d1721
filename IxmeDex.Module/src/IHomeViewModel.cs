/*
 * Declares the home screen modes, a view model with title, mode, visibility and enabled state, and
 * a factory that turns delegates into WPF commands.
 */
using System;

namespace IxmeDex
{
    public enum HomeMode
    {
        None,
        New,
        Open,
        SaveAs,
        Options,
        Help,
        Info
    }

    public interface IHomeViewModel
    {
        string Title { get; }
        HomeMode Mode { get; }

        bool Visible { get; set; }
        bool Enable { get; set; }
    }

    public interface ICommandCreator
    {
        /// <summary>
        /// Leaving canExecute null is allowed, since it defaults to null.
        /// </summary>
        System.Windows.Input.ICommand MakeCommand(Action<object> execute, Func<object, bool> canExecute = null);
    }
}

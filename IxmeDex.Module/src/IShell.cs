using System.Windows.Input;
using IxmeDex.Core;

namespace IxmeDex
{
    /// <summary>
    /// Defines the layout spaces
    /// </summary>
    public enum RegionSide
    {
        /// <summary>
        /// The left region
        /// </summary>
        Left,

        /// <summary>
        /// The top region
        /// </summary>
        Top,

        /// <summary>
        /// The right region
        /// </summary>
        Right,

        /// <summary>
        /// The bottom region
        /// </summary>
        Bottom,

        /// <summary>
        /// The central region
        /// </summary>
        Center
    }

    /// <summary>
    /// Host window contract that modules use to place views and report their state.
    /// </summary>
    public interface IShell
    {
        RoutedUICommand MoveToLib { get; }
        IDialogService DialogService { get; }

        /// <summary>
        /// Returns an object for the placed view, which the caller owns and keeps as it needs.
        /// </summary>
        object AddView(IView view, RegionSide side);
        void LoadModule(IModule module);
        void ActiveModule(IModule module);
        void UpdateTitleModule(IModule module);
        void SaveSettings();
        /// <summary>
        /// Lets callers check whether a module is already loaded before calling LoadModule again.
        /// </summary>
        bool IsLoadedModule(IModule module);
    }
}

/*
 * Declares a view the shell places through IShell.AddView: its title, body and visibility.
 */
namespace IxmeDex
{
    public interface IView
    {
        string Title { get; }
        object Body { get; }
        bool Visible { get; set; }
    }
}

/*
 * Exposes a project's read-only author and comment, which Update sets together.
 */
using IxmeDex.Models;
using Newtonsoft.Json;

namespace IxmeDex.ViewModels
{
    public interface IProjectCommentView
    {
        string Author { get; }
        string Comment { get; }

        void Update(string author, string comment);
    }
}

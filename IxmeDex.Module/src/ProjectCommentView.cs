/*
 * Gives a view the current document's author and comment, reading them from the module's document
 * and sending edits through the module's editor.
 */
using IxmeDex.ViewModels;

namespace IxmeDex
{
    public class ProjectCommentView : IProjectCommentView
    {
        private Module module;
        public ProjectCommentView(Module mainModule)
        {
            this.module = mainModule;
        }

        public string Author { get { return module.Document.Author; } }
        public string Comment { get { return module.Document.Comment; } }
        public void Update(string author, string comment)
        {
            module.Editor.SetDocumentComment(author, comment);
        }
    }
}

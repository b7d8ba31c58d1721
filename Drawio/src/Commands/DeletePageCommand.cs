/*
 * Deletes a page from the drawing as an undoable step. Before removing the page, it moves the
 * editor to a neighbouring page and keeps the page's PageState. The constructor records the page's
 * index, the page to show instead, the selection and its state entry. Execute switches pages,
 * removes the page and its pageStates entry, and Cancel reinserts both at the same index and
 * reactivates it. The page is freed only when the command leaves the command stack.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using res = Drawio.Res.Resource;

namespace Drawio.Commands
{
    class DeletePageCommand : Command
    {
        readonly Page deletingPage;
        readonly Page activatingPage;
        // below field hold the selected shapes state of editor and is used to restore the editor state on cancel.
        readonly List<Shape> prevSelected;
        readonly EventHandler<PageEventArgs> handler;
        bool executed;
        readonly Dictionary<Page, PageState> pageStates;
        readonly PageState state;
        readonly int deletingPageIndex;

        public DeletePageCommand(DrawingEditor editor, Page page, EventHandler<PageEventArgs> handler, Dictionary<Page, PageState> pageStates) : base(editor)
        {
            this.deletingPage = page ?? throw new ArgumentNullException("page");
            this.pageStates = pageStates ?? throw new ArgumentNullException("pageStates");

            this.handler = handler;
            deletingPageIndex = editor.drawing.Pages.IndexOf(deletingPage);
            // The page before it is chosen, or the second page when deleting the first. With pages
            // [A,B,C], deleting A or C activates B. This needs at least two pages, since Pages[1]
            // throws otherwise.
            activatingPage = deletingPageIndex > 0 ?
                            editor.drawing.Pages[deletingPageIndex - 1] :
                            editor.drawing.Pages[1];

            prevSelected = new List<Shape>(editor.Selected);

            // The page must have an entry in pageStates, or the indexer throws here.
            state = pageStates[deletingPage];
        }

        public override string Title => res.DeletePage;

        protected override void Cancel()
        {
            executed = false;
            // Reinserting at the saved index restores the original order. pageStates.Add throws if
            // the page already has an entry.
            editor.drawing.Pages.Insert(deletingPageIndex, deletingPage);
            pageStates.Add(deletingPage, state);

            handler?.Invoke(editor, new PageEventArgs(deletingPage, activatingPage, executed));
            // The page is made active after listeners have been told it is back.
            editor.ActivePage = deletingPage;
        }

        protected override void Execute()
        {
            executed = true;
            editor.ActivePage = activatingPage; // IMPORTANT: guard against deleting active page.
            editor.drawing.Pages.Remove(deletingPage);
            pageStates.Remove(deletingPage); // IMPORTANT: not freeing it, putting it for next undo. that handles clean up too.

            handler?.Invoke(editor, new PageEventArgs(deletingPage, activatingPage, executed));
            editor.IsModified = true;
        }

        public override void RemovingFromCommandStack()
        {
            // The page is cleaned up only once the command can no longer be undone, since Cancel
            // reuses the same Page object.
            editor.CleanPageFromMemory(deletingPage);
        }
    }
}

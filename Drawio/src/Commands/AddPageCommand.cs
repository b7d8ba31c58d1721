/*
 * Undoable addition of a page to the drawing, paired with a PageState entry in the caller's
 * dictionary. Execute appends the page, registers its state, notifies the handler and then makes
 * the new page active. Cancel first restores the page that was active at construction, then
 * removes the page and its state.
 */
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    internal class AddPageCommand : Command
    {
        private readonly Page page;
        private readonly Page activePage;
        private readonly EventHandler<PageEventArgs> handler;
        private bool executed;
        private readonly Dictionary<Page, PageState> pageStates;
        private readonly PageState state;

        public AddPageCommand(DrawingEditor editor, Page page, EventHandler<PageEventArgs> handler,
            Dictionary<Page, PageState> pageStates) : base(editor)
        {
            this.page = page ?? throw new ArgumentNullException(nameof(page));
            this.pageStates = pageStates ?? throw new ArgumentNullException(nameof(pageStates));
            this.handler = handler;
            activePage = editor.ActivePage;
            // Created once, so a redo registers the same PageState object that an earlier undo
            // removed.
            state = new PageState();
        }

        public override string Title => Res.Resource.AddPage;

        protected override void Cancel()
        {
            executed = false;
            editor.ActivePage = activePage;
            editor.drawing.Pages.Remove(page);
            pageStates.Remove(page);
            handler?.Invoke(editor, new PageEventArgs(page, activePage, executed));
        }

        protected override void Execute()
        {
            executed = true;
            editor.drawing.Pages.Add(page);
            // Dictionary.Add throws if the page already has an entry.
            pageStates.Add(page, state);
            // The handler runs before the switch, while ActivePage is still the previous page.
            handler?.Invoke(editor, new PageEventArgs(page, activePage, executed));
            editor.ActivePage = page;
            editor.IsModified = true;
        }
    }
}

/*
 * Undoable placement of a jump destination shape on the page that was active at construction.
 * Execute registers the shape with its source jump, adds it and then its children to the page, and
 * makes it the only selection. Cancel unregisters it, removes the children before the shape, and
 * clears the selection. The selection taken at construction goes to the handler in both
 * directions.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    public class AddDstJumpCommand : Command
    {
        private readonly JumpDstShape _jump;
        private readonly EventHandler<ShapeEventArgs> _handler;
        private readonly List<Shape> prevSelected;
        private readonly Page _page;
        private bool executed;

        public AddDstJumpCommand(DrawingEditor editor, JumpDstShape jump, EventHandler<ShapeEventArgs> handler) : base(editor)
        {
            this._jump = jump;
            // Snapshot taken into a new list, so later changes to the editor's selection do not
            // alter what the handler receives.
            this.prevSelected = new List<Shape>(editor.selected);
            this._handler = handler;
            this._page = editor.ActivePage;
        }

        public override string Title => Res.Resource.AddJumpDest;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != _page) editor.ActivePage = _page;
            _jump.SrcJump.RemoveDestination(_jump);
            // Childs may be null; the null-conditional call then skips child removal, and the same
            // holds in Execute.
            _jump.Childs?.ForEach(c => { _page.Shapes.Remove(c); });
            _page.Shapes.Remove(_jump);
            editor.selected.Clear();
            _handler?.Invoke(editor, new ShapeEventArgs(_jump, prevSelected, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != _page) editor.ActivePage = _page;
            _jump.SrcJump.AddDestination(_jump);
            _page.Shapes.Add(_jump);
            _jump.Childs?.ForEach(c => { _page.Shapes.Add(c); });
            editor.selected.Clear();
            editor.selected.Add(_jump);
            _handler?.Invoke(editor, new ShapeEventArgs(_jump, prevSelected, executed));
            editor.IsModified = true;
        }
    }
}

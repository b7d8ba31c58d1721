/*
 * Undoable placement of a jump source shape together with the connector built for it. Execute adds
 * the jump and its children to the page, notifies the handler, and then runs the wrapped
 * AddConnCommand. Cancel undoes the connector first and only then removes the children and the
 * jump, which reverses Execute's order.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    public class AddSrcJumpCommand : Command
    {
        private readonly AddConnCommand _connCmd;
        private readonly JumpSrcShape _jump;
        private readonly EventHandler<ShapeEventArgs> _handler;
        private readonly Page _page;
        private bool executed;

        public AddSrcJumpCommand(DrawingEditor editor, JumpSrcShape jump, EventHandler<ShapeEventArgs> handler, AddConnCommand connCmd) : base(editor)
        {
            this._jump = jump;
            this._handler = handler;
            // Only the connector command is null-checked; jump and handler are stored as given.
            this._connCmd = connCmd ?? throw new ArgumentNullException(nameof(connCmd));
            this._page = editor.ActivePage;
        }

        public override string Title => Res.Resource.AddJumpSrc;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != _page) editor.ActivePage = _page;
            _connCmd.PerformCancel();
            _jump.Childs?.ForEach(c => { _page.Shapes.Remove(c); });
            _page.Shapes.Remove(_jump);
            _handler?.Invoke(editor, new ShapeEventArgs(_jump, null, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != _page) editor.ActivePage = _page;

            _page.Shapes.Add(_jump);
            _jump.Childs?.ForEach(c => { _page.Shapes.Add(c); });
            _handler?.Invoke(editor, new ShapeEventArgs(_jump, null, executed));
            // The connector is added only after the jump and its children are on the page and the
            // handler has been told.
            _connCmd.PerformExecute();
            editor.IsModified = true;
        }
    }
}

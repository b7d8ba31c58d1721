/*
 * Undoable addition of a connector between two jacks on the page that was active when the command
 * was built. Execute puts the connector on that page and registers it on its source and
 * destination jacks. It optionally attaches a hub, adds a jump sign when either end belongs to a
 * JumpDstShape, and makes the connector the only selection. Cancel undoes the same steps in nearly
 * reverse order and clears the selection. Both report through the optional handler with the
 * executed flag and no previous selection.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    public class AddConnCommand : Command
    {
        private readonly ConnShape conn;
        private readonly Page page;
        private readonly EventHandler<ShapeEventArgs> handler;
        private bool executed;
        /// <summary>
        /// Optional; when null, no hub is attached to the source jack and none is placed on the
        /// page.
        /// </summary>
        private readonly HubShape hub;

        public AddConnCommand(DrawingEditor editor, ConnShape conn, EventHandler<ShapeEventArgs> handler, HubShape hub) : base(editor)
        {
            this.conn = conn ?? throw new ArgumentNullException(nameof(conn));
            this.handler = handler;
            // Captured once, so Execute and Cancel act on this page even if another page has
            // become active since; both switch back to it first.
            page = editor.ActivePage;
            this.hub = hub;
        }

        public override string Title => Res.Resource.AddConnector;
        public ConnShape Connector => conn;

        protected override void Cancel()
        {
            // Set before the handler runs, so the event reports the undo as not executed.
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            // Only one end gets a sign. The source end is checked first, and the sign text comes
            // from the opposite jack, which matches what Execute added.
            if (conn.srcJack.Parent is JumpDstShape)
            {
                var jump = (conn.srcJack.Parent as JumpDstShape);
                var dest = editor._GetJumpDestinationText(conn.dstJack);
                jump.RemoveSign(dest);
                jump.SrcJump.UpdateDestSigns();
            }
            else if (conn.dstJack.Parent is JumpDstShape)
            {
                var jump = (conn.dstJack.Parent as JumpDstShape);
                var dest = editor._GetJumpDestinationText(conn.srcJack);
                jump.RemoveSign(dest);
                jump.SrcJump.UpdateDestSigns();
            }

            // The hub is detached before the connector leaves the page and its jacks. In Execute
            // it is attached after them.
            if (hub != null)
            {
                conn.srcJack.RemoveHub(hub);
                page.Shapes.Remove(conn.Hub);
            }
            page.Shapes.Remove(conn);
            conn.srcJack.RemoveConnector(conn);
            conn.dstJack.RemoveConnector(conn);
            editor.selected.Clear();
            handler?.Invoke(editor, new ShapeEventArgs(conn, null, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            page.Shapes.Add(conn);
            conn.srcJack.AddConnector(conn);
            conn.dstJack.AddConnector(conn);
            if (hub != null)
            {
                conn.srcJack.AddHub(hub);
                page.Shapes.Add(conn.Hub);
            }
            if (conn.srcJack.Parent is JumpDstShape)
            {
                var jump = (conn.srcJack.Parent as JumpDstShape);
                var dest = editor._GetJumpDestinationText(conn.dstJack);
                jump.AddSign(dest);
                jump.SrcJump.UpdateDestSigns();
            }
            else if (conn.dstJack.Parent is JumpDstShape)
            {
                var jump = (conn.dstJack.Parent as JumpDstShape);
                var dest = editor._GetJumpDestinationText(conn.srcJack);
                jump.AddSign(dest);
                jump.SrcJump.UpdateDestSigns();
            }
            editor.selected.Clear();
            editor.selected.Add(conn);
            handler?.Invoke(editor, new ShapeEventArgs(conn, null, executed));
            editor.IsModified = true;
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void RemovingFromCommandStack()
        {
            base.RemovingFromCommandStack();
        }
    }
}

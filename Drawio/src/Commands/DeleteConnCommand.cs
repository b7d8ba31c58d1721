/*
 * Removes one connector from its jacks as an undoable step, with the links that depend on it. The
 * constructor records where the connector sits in its source jack and which sibling connectors
 * name it as manualConnector. Execute removes the matching sign from a jump-destination shape and
 * detaches the connector from surviving jacks. It clears those manualConnector links, and may
 * detach a lone remaining hub into a HubStore. Cancel restores each of these in the same places
 * and both call the editor's deleted-connector hook.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    class DeleteConnCommand : Command
    {
        readonly ConnShape conn;
        readonly List<Shape> deepList;
        readonly HubShape hub;
        readonly int iHub;
        readonly int iConn;
        readonly bool first; // conn is first conn belonging to hub.
        List<ConnShape> manuals = new List<ConnShape>();
        HubStore hubStore; // store hub infp when deleting single conn which has no other conns.

        /// <summary>
        /// Stays -1 until Execute stores the position RemoveSign returned; Cancel reinserts the
        /// sign there.
        /// </summary>
        int iSign = -1;

        public DeleteConnCommand(DrawingEditor editor, List<Shape> deepList, ConnShape conn) : base(editor)
        {
            this.conn = conn ?? throw new ArgumentNullException("conn");
            this.deepList = deepList ?? throw new ArgumentNullException("deepList");

            // Saved so Cancel can put the connector back at the same position in the source jack's
            // list.
            iConn = conn.srcJack.conns.IndexOf(conn);
            foreach (var c in conn.srcJack.conns)
                if (c.manualConnector == conn)
                    manuals.Add(c); // item may come more than once. for extreme case.
            if (conn.srcJack.conns.Count > 1)
            {
                hub = conn.Hub ?? conn.srcJack.conns[1].Hub;
                if (hub != null)
                {
                    iHub = conn.srcJack.hubs.IndexOf(hub);
                    first = conn.Hub == null;
                }
            }
        }

        public override string Title => Res.Resource.DeleteConnector;

        protected override void Cancel()
        {
            // Only one end is handled. The source jack's parent is checked first, and the sign
            // text comes from the opposite jack. It is put back at iSign before the jump shape
            // refreshes its destination signs.
            if (conn.srcJack.Parent is JumpDstShape)
            {
                JumpDstShape jd = conn.srcJack.Parent as JumpDstShape;
                string text = editor._GetJumpDestinationText(conn.dstJack);
                jd.InsertSign(iSign, text);
                jd.SrcJump.UpdateDestSigns(); // we should ignore ret
            }
            else if (conn.dstJack.Parent is JumpDstShape)
            {
                JumpDstShape jd = conn.dstJack.Parent as JumpDstShape;
                string text = editor._GetJumpDestinationText(conn.srcJack);
                jd.InsertSign(iSign, text);
                jd.SrcJump.UpdateDestSigns(); // we should ignore ret
            }

            // Jacks listed in deepList are skipped here and in Execute, so only a jack that is not
            // being deleted has its connector list changed. The source jack gets the connector
            // back at iConn, while the destination jack appends it.
            if (conn.srcJack != null && !deepList.Contains(conn.srcJack))
                conn.srcJack.InsertConnector(iConn, conn);
            if (conn.dstJack != null && !deepList.Contains(conn.dstJack))
                conn.dstJack.AddConnector(conn);

            foreach (var c in manuals)
                c.manualConnector = conn;

            JackShape jack = conn.srcJack;
            // The hub is restored only if Execute stashed one, the jack still has connectors and
            // the hub is not already attached. Clearing hubStore afterwards stops it being applied
            // twice.
            if (jack.conns != null && hubStore != null && !jack.hubs.Contains(hubStore.Hub))
            {
                jack.AddHub(hubStore.Hub);
                hubStore.Owner.Hub = hubStore.Hub;
                hubStore = null;
            }

            editor.DoDeletedConn(conn);
        }

        protected override void Execute()
        {
            if (conn.srcJack.Parent is JumpDstShape)
            {
                JumpDstShape jd = conn.srcJack.Parent as JumpDstShape;
                string text = editor._GetJumpDestinationText(conn.dstJack);
                // The returned index is what Cancel later passes to InsertSign.
                iSign = jd.RemoveSign(text);
                jd.SrcJump.UpdateDestSigns(); // ignore ret
            }
            else if (conn.dstJack.Parent is JumpDstShape)
            {
                JumpDstShape jd = conn.dstJack.Parent as JumpDstShape;
                string text = editor._GetJumpDestinationText(conn.srcJack);
                iSign = jd.RemoveSign(text);
                jd.SrcJump.UpdateDestSigns(); // ignore ret
            }

            if (conn.srcJack != null && !deepList.Contains(conn.srcJack))
                conn.srcJack.RemoveConnector(conn);
            if (conn.dstJack != null && !deepList.Contains(conn.dstJack))
                conn.dstJack.RemoveConnector(conn);

            foreach (var c in manuals)
                c.manualConnector = null;

            JackShape jack = conn.srcJack;
            // Example: a source jack with connectors A and B and one hub H. Deleting B leaves only
            // A, so H is detached from the jack and A.Hub is cleared. Both are kept in HubStore
            // for Cancel.
            if (jack.conns?.Count == 1) // here srcJack refers to conn.srcJack only. opposite will occur when we delete dest jack.
            {
                if (jack.hubs?.Count == 1) // single conn with hub. we could refer jack.hubs[0] instead of conn.Hub
                {
                    HubShape hub = jack.hubs[0];
                    jack.RemoveHub(hub);
                    jack.conns[0].Hub = null;

                    hubStore = new HubStore() { Hub = hub, Owner = jack.conns[0] };
                }
            }

            editor.DoDeletedConn(conn);
        }
    }

    /// <summary>
    /// Holds a hub detached by Execute together with the connector whose Hub it was.
    /// </summary>
    class HubStore
    {
        public HubShape Hub { get; set; }
        public ConnShape Owner { get; set; }
    }
}

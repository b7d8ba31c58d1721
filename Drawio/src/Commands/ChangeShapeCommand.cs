/*
 * Swaps one shape on the active page for the first shape of a pasted fragment, as an undoable
 * step. The constructor pastes the fragment into the page, then moves and resizes it onto the old
 * shape's place. Execute hands the old shape's Data and children to selList[0]. It takes the old
 * shape's items out of page.Shapes, puts the fragment's pastList at the old shape's index and
 * selects the new shapes. Cancel moves Data and children back, removes the pasted shapes,
 * reinserts the old ones and restores the selection captured at construction.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using res = Drawio.Res.Resource;

namespace Drawio.Commands
{
    public class ChangeShapeCommand : Command
    {
        readonly List<Shape> prevSelected;
        readonly string objectName;
        readonly Shape oldShape;
        List<Shape> removeDeepList;
        readonly PageFragment newShapeFragment;
        readonly EventHandler<ChangeShapeEventArgs> handler;
        readonly Page page;
        bool executed;

        public ChangeShapeCommand(DrawingEditor editor,
            string objectName,
            Shape oldShape,
            PageFragment newShapeFragment,
            EventHandler<ChangeShapeEventArgs> handler) : base(editor)
        {
            if (oldShape == null) throw new ArgumentNullException("oldShape");
            if (newShapeFragment == null) throw new ArgumentNullException("newShapeFragment");

            this.oldShape = oldShape;
            this.newShapeFragment = newShapeFragment;
            // Snapshot taken before the fragment is pasted below; Cancel rebuilds the selection
            // from it.
            prevSelected = new List<Shape>(editor.selected);
            this.objectName = objectName;
            this.handler = handler;

            page = editor.ActivePage;

            // Pasting happens once, at construction, not in Execute, so redo reuses the same
            // pasted shapes.
            foreach (Shape s in this.newShapeFragment.deepList)
                s.PasteTo(page);

            {
                // Offsets are taken against selList[0]. For example, an old shape at (100,50)
                // sized 80x40 and a new one at (10,10) sized 60x30 give dx=90, dy=40, dw=20,
                // dh=10. Moving by (90,40) puts it at (100,50), and Size adds 20x10 to make it
                // 80x40.
                double dx = oldShape.X - newShapeFragment.selList[0].X;
                double dy = oldShape.Y - newShapeFragment.selList[0].Y;
                double dw = oldShape.Width - newShapeFragment.selList[0].Width;
                double dh = oldShape.Height - newShapeFragment.selList[0].Height;

                newShapeFragment.selList.ForEach(s => s.Move(dx, dy, newShapeFragment.selList)); // it is a pasted list so we can move it in any direction.
                newShapeFragment.selList[0].Size(4, dw, dh);
            }
        }

        public override string Title => string.Format(res.ShapeChanged, objectName);

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            // Data is handed back to the old shape and cleared on the new one, so only one of them
            // holds it at a time.
            oldShape.Data = newShapeFragment.selList[0].Data;
            newShapeFragment.selList[0].Data = null;
            // Each pass moves the first child, and the loop stops only once Childs becomes null.
            while (newShapeFragment.selList[0].Childs != null)
            {
                Shape child = newShapeFragment.selList[0].Childs[0];
                newShapeFragment.selList[0].RemoveChild(child);
                oldShape.AddChild(child);
            }

            newShapeFragment.pastList.ForEach(s => page.Shapes.Remove(s));
            // removeDeepList is sorted by ascending SavedIndex, so inserting in list order puts
            // each shape back at its own saved position.
            removeDeepList.ForEach(s => page.Shapes.Insert(s.SavedIndex, s));
            // following is important, pasting newShapeFragment.selList can change mSelected list. but clearing selected 
            //  everytime is not the answer. because first command, second command, undo, undo, redo, redo
            // So old selected state should also be recreated.
            editor.selected.Clear();
            editor.selected.AddRange(prevSelected);

            handler?.Invoke(this, new ChangeShapeEventArgs(oldShape, removeDeepList, newShapeFragment, prevSelected, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            newShapeFragment.selList[0].Data = oldShape.Data;
            oldShape.Data = null;
            // The list of shapes to remove is built on the first Execute only and reused on redo.
            // FillItemList collects the old shape and its related items, and sorting by SavedIndex
            // lets Cancel reinsert them in order.
            if (removeDeepList == null)
            {
                removeDeepList = new List<Shape>();
                oldShape.FillItemList(removeDeepList);
                removeDeepList.Sort((s1, s2) => s1.SavedIndex.CompareTo(s2.SavedIndex));
            }

            removeDeepList.ForEach(s => page.Shapes.Remove(s));
            // Removal comes first, so the pasted shapes take the slot that starts at the old
            // shape's saved index.
            page.Shapes.InsertRange(oldShape.SavedIndex, newShapeFragment.pastList);
            // Each pasted shape records its _index as SavedIndex, the value index-based
            // reinsertion relies on.
            newShapeFragment.pastList.ForEach(s => s.SavedIndex = s._index);
            while (oldShape.Childs != null)
            {
                Shape child = oldShape.Childs[0];
                oldShape.RemoveChild(child);
                newShapeFragment.selList[0].AddChild(child);
            }

            editor.selected.Clear();
            // The new shapes become the selection, replacing whatever pasting or the old selection
            // left.
            editor.selected.AddRange(newShapeFragment.selList);

            handler?.Invoke(this, new ChangeShapeEventArgs(oldShape, removeDeepList, newShapeFragment, prevSelected, executed));
        }
    }
}

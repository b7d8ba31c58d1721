/*
 * Undoable command that moves one shape, together with the shapes its GetZOrderList returns, to a
 * new place in its page's Shapes list, which holds the drawing order. The constructor records the
 * page and the shape's starting index. Execute removes the whole list and reinserts it at the
 * front, at the back, or one step up or down, then makes the shape the only selection and raises
 * the handler. Cancel hands the saved index back to the shape and clears the selection.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;

namespace Drawio.Commands {
	/// <summary>
	///  Change Z-Order of shapes
	/// </summary>
	class OrderCommand : Command {
		EventHandler<ShapeEventArgs> handler;
		int index;
		ZOrder order;
		Page page;
		Shape shape;
		bool executed;
		public OrderCommand(DrawingEditor editor, Shape shape, ZOrder order, EventHandler<ShapeEventArgs> handler)
				: base(editor) {
			this.shape = shape ?? throw new ArgumentNullException("shape");
			this.handler = handler;
			page = editor.ActivePage;
			this.order = order;
			// Read once, before any reordering: every Execute tests its bounds against this value,
			// and Cancel restores it.
			index = page.Shapes.IndexOf(shape);
		}
		public override string Title { get {
			switch(order) {
				case ZOrder.ToFront:
					return Resource.OrderFront;
				case ZOrder.MoveFront:
					return Resource.OrderMoveFront;
				case ZOrder.ToBack:
					return Resource.OrderBack;
				case ZOrder.MoveBack:
					return Resource.OrderMoveBack;
				default:
					return "OrderCommand";
			}
		} }
		protected override void Cancel() {
			if (executed) {
				if (editor.ActivePage != page) {
					editor.ActivePage = page;
				}
				// The shape is detached first, then OrderCancel puts it back at the index saved by
				// the constructor.
				shape.RiseRemoveFromPage();
				shape.OrderCancel(index);
				editor.selected.Clear();
				executed = false;
				handler?.Invoke(editor, new ShapeEventArgs(shape, null, executed));
			}
		}
		protected override void Execute() {
			executed = true;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			switch (order) {
				case ZOrder.ToFront: // Shape -> Top Page
					// If the shape is already the last entry it is already on top, so nothing
					// moves; otherwise removing and then appending keeps the list's own order at
					// the end.
					if (index < page.Shapes.Count - 1) {
						List<Shape> list = shape.GetZOrderList();
						list.ForEach(s => page.Shapes.Remove(s));
						list.ForEach(s => page.Shapes.Add(s));
					}
					break;
				case ZOrder.ToBack: // Shape -> Bottom Page
					if (index > 0) {
						List<Shape> list = shape.GetZOrderList();
						list.ForEach(s => page.Shapes.Remove(s));
						// ind advances on each insert, so the shapes land at the start in their
						// list order; for example, three shapes go to indices 0, 1 and 2.
						int ind = 0;
						list.ForEach(s => page.Shapes.Insert(ind++, s));
					}
					break;
				case ZOrder.MoveFront: // Shape move to one position up
					if (index < page.Shapes.Count-1) {
						// The upper neighbour is found before the removal shifts later indices,
						// and its index is read again afterwards so the list is inserted just past
						// it.
						Shape upperMaster = page.Shapes[shape.GetZIndex(order)+1];
						List<Shape> list = shape.GetZOrderList();
						list.ForEach(s => page.Shapes.Remove(s));
						int upperIndex = upperMaster.GetZIndex(order) + 1;
						list.ForEach(s => page.Shapes.Insert(upperIndex++, s));
					}
					break;
				case ZOrder.MoveBack: // Shape move to one position down
					if (index > 0) {
						Shape lowerMaster = page.Shapes[index-1].GetZMaster();
						List<Shape> list = shape.GetZOrderList();
						list.ForEach(s => page.Shapes.Remove(s));
						// Math.Max turns an IndexOf result of -1 into 0, so insertion then starts
						// at the beginning of the list.
						int lowerIndex = Math.Max (0, page.Shapes.IndexOf(lowerMaster));
						list.ForEach(s => page.Shapes.Insert(lowerIndex++, s));
					}
					break;
			}
			editor.selected.Clear();
			editor.selected.Add(shape);
			handler?.Invoke(editor, new ShapeEventArgs(shape, null, executed));
			editor.IsModified = true;
		}
	}
}

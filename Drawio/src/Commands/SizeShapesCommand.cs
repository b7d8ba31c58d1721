/*
 * Undoable resize of the selected shapes. The constructor copies the selection and builds a deep
 * list the same way the rotate command does. Execute calls Size on each shape with id and the
 * deltas, and Cancel calls it with the negated deltas. Both then reselect exactly those shapes and
 * report to the handler.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;

namespace Drawio.Commands {
	class SizeShapesCommand : Command {
		List <Shape> selList;
		List <Shape> deepList;
		int id;
		double dx;
		double dy;
		Page page;
		EventHandler<ShapesSizeEventArgs> handler;
		EventHandler<SelectEventArgs> refresh;
		bool executed;

		public SizeShapesCommand(DrawingEditor editor, List<Shape> selList,
				int id, double dx, double dy, EventHandler<ShapesSizeEventArgs> handler, EventHandler<SelectEventArgs> refresh) : base(editor) {
			if (selList == null) {
				throw new ArgumentNullException("selList");
			}
			this.selList = new List<Shape>(selList);
			this.id = id;
			this.dx = dx;
			this.dy = dy;
			this.handler = handler;
			this.refresh = refresh;
			page = editor.ActivePage;
			// deepList starts as a copy of the selection, so FillDeepList can add to it while
			// selList stays unchanged.
			deepList = new List<Shape>(this.selList);
			this.selList.ForEach(s => { s.FillDeepList(this.selList, deepList); });
		}

		public override string Title { get { return Resource.ResizeShapes; } }
		protected override void Cancel() { 
			executed = false;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			// Undo relies on Size reversing itself: a change of (+10, -5) is undone by (-10, +5)
			// with the same id.
			selList.ForEach(s => { s.Size(id, -dx, -dy); });
			editor.selected.Clear();
			selList.ForEach(s => { editor.selected.Add(s); });
			handler?.Invoke(editor, new ShapesSizeEventArgs(selList, deepList, id, -dx, -dy, executed));
		}

		protected override void Execute() { 
			executed = true;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			selList.ForEach(s => { s.Size(id, dx, dy); });
			editor.selected.Clear();
			selList.ForEach(s => { editor.selected.Add(s); });
			handler?.Invoke(editor, new ShapesSizeEventArgs(selList, deepList, id, dx, dy, executed));
			editor.IsModified = true;
		}
	}
}

/*
 * Undoable rotation of the selected shapes by a whole-number angle. The constructor copies the
 * selection and builds deepList from it, letting each shape add more through FillDeepList. Execute
 * rotates every selected shape by the angle and Cancel by its negative. Both pass the selection,
 * the deep list and the signed angle to the handler.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;
namespace Drawio.Commands {
	public class RotateShapesCommand : Command {
		List <Shape> selList;
		List <Shape> deepList;
		int angle;
		Page page;
		EventHandler<ShapesAngleEventArgs> handler;
		bool executed;

		public RotateShapesCommand(DrawingEditor editor, List<Shape> selList, int angle, EventHandler<ShapesAngleEventArgs> handler)
				: base(editor) {
			if (selList == null) {
				throw new ArgumentNullException("selList");
			}
			this.selList = new List<Shape>(selList);
			this.angle = angle;
			this.handler = handler;
			page = editor.ActivePage;
			deepList = new List<Shape>(this.selList);
			// Only selList shapes are rotated; deepList is passed to the handler alongside them.
			this.selList.ForEach(s => { s.FillDeepList(this.selList, deepList); });
		}

		public override string Title { get { return Resource.RotateShape; } }
		protected override void Cancel() { 
			executed = false;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			// Undo is a rotation by the negated angle, so 90 is undone by -90.
			selList.ForEach(s => { s.Rotate(-angle); });
			handler?.Invoke(editor, new ShapesAngleEventArgs(selList, deepList, -angle, executed));
		}

		protected override void Execute() { 
			executed = true;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			selList.ForEach(s => { s.Rotate(angle); });
			handler?.Invoke(editor, new ShapesAngleEventArgs(selList, deepList, angle, executed));
		}
	}
}

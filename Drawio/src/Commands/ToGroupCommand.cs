/*
 * Undoable grouping of shapes into a GroupShape that is already built. The constructor remembers
 * the selection and the page index of each group item before the last. Execute sets Group on items
 * that have none, detaches the recorded items, inserts the group at the last item's slot and
 * re-adds the recorded items after it, then selects the group. Cancel detaches them again, removes
 * the group, re-adds each item at its saved index and clears Group on all items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drawio.Res;

namespace Drawio.Commands {
	/// <summary>
	/// Create group command.
	/// </summary>
	class ToGroupCommand : Command {
		Shapes.GroupShape shape;
		Page page;
		List<Shape> selList;
		EventHandler<ShapeEventArgs> handler;
		bool executed;
		Dictionary<Shape, int> savedIndexes;  // < shape, index >
		public ToGroupCommand(DrawingEditor editor, Shapes.GroupShape shape, EventHandler<ShapeEventArgs> handler):base(editor) {
			this.shape = shape ?? throw new ArgumentNullException("shape");
			this.handler = handler;
			page = editor.ActivePage;
			selList = new List<Shape>(editor.selected);
			savedIndexes = new Dictionary<Shape, int>();
			for (int i = 0; i < shape.items.Count - 1; i++) {
				var member = shape.items[i];
				int index = page.Shapes.IndexOf(member);
				savedIndexes.Add(member, index);
			}
		}

		#region ICommand
		public override string Title { get { return Resource.ToGroup; } }

		protected override void Cancel() {
			executed = false;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			foreach (var item in savedIndexes) {
				item.Key.RiseRemoveFromPage();
			}
			page.Shapes.Remove(shape);

			foreach (var item in savedIndexes) {
				item.Key.RiseInGroup(item.Value);
			}
			shape.items.ForEach(s => { s.Group = null; });
			editor.selected.Clear();
			foreach (var x in shape.items) {
				editor.selected.Add(x);
			}
			handler?.Invoke(editor, new ShapeEventArgs(shape, selList, executed));
		}

		protected override void Execute() {
			executed = true;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			shape.items.ForEach(s => {
				if (s.Group == null) {
					s.Group = shape;
				}
			});
			foreach (var item in savedIndexes) {
				item.Key.RiseRemoveFromPage();
			}
			// The last item stays in the list and marks the spot; index++ gives the group that
			// slot and puts the detached items at the positions that follow.
			int index = page.Shapes.IndexOf(shape.items.Last());
			page.Shapes.Insert(index++, shape);
			foreach (var item in savedIndexes) {
				item.Key.RiseInGroup(index++);
			}
			editor.selected.Clear();
			editor.selected.Add(shape);
			handler?.Invoke(editor, new ShapeEventArgs(shape, selList, executed));
		}
		#endregion

		/// <summary>
		/// Checks the list itself, then the items of the first group found in it.
		/// </summary>
		bool IsContains(List<Shape> list, Shape s) {
			if(list.Contains(s)) {
				return true;
			}
			foreach (var i in list) {
				if (i is Shapes.GroupShape g) {
					return IsContains(g.items, s);
				}
			}
			return false;
		}
	}
}

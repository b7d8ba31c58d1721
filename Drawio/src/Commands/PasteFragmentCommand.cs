/*
 * Undoable paste of a PageFragment onto the active page. The constructor attaches the fragment's
 * shapes to the page, rebuilds their pins, and remembers the selection and the current end of the
 * shape list. Execute appends the pasted shapes there and selects the fragment's selection list;
 * Cancel removes that same range and restores the old selection. When the content reaches past the
 * page's width or height, Execute also runs a page-properties command that enlarges the page, and
 * Cancel undoes it.
 */
using System;
using System.Collections.Generic;
using Drawio.Res;

namespace Drawio.Commands {
	public sealed class PasteFragmentCommand : Command {
		PageFragment frag;
		Page page;
		List<Shape> prevSelected;
		EventHandler<PasteEventArgs> handler;
		bool executed;
		int index;
		EventHandler<PageEventArgs> extraHandler;
		Command extraCommand;

		public PasteFragmentCommand(DrawingEditor editor, PageFragment frag,
					EventHandler<PasteEventArgs> handler,
					EventHandler<PageEventArgs> extraHandler) : base(editor) {
			this.frag = frag ?? throw new ArgumentNullException("frag");
			this.prevSelected = new List<Shape>(editor.selected);
			this.handler = handler;
			this.extraHandler = extraHandler;
			page = editor.ActivePage;
			// Pasted shapes are appended, so this count is where they start; Cancel removes
			// exactly pastList.Count entries from this index.
			index = page.Shapes.Count;
			foreach(Shape item in this.frag.deepList) {
				item.PasteTo(page);
			}
			frag.deepList.ForEach(shape => {
				shape.InitPins();
			});
		}

		public override string Title { get { return Resource.Paste; } }
		protected override void Cancel() {
			executed = false;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			page.Shapes.RemoveRange(index, frag.pastList.Count);
			editor.selected.Clear();
			editor.selected.AddRange(prevSelected);
			handler?.Invoke(editor, new PasteEventArgs(frag, prevSelected, executed));
			extraCommand?.DoCancel();
		}

		protected override void Execute() {
			executed = true;
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			page.Shapes.AddRange(frag.pastList);
			editor.selected.Clear();
			editor.selected.AddRange(frag.selList);
			handler?.Invoke(editor, new PasteEventArgs(frag, prevSelected, executed));
			editor.IsModified = true;
			Rect r = page.GetMinimizeBound();
			if(r.Right >= page.Width || r.Bottom >= page.Height) {
				// The enlarge command is built once and reused on redo, so its snapshot of the
				// original page size stays the one Cancel restores.
				if(extraCommand == null) {
					var prop = new PageProps {
						Name = page.Name,
						Width = r.Right >= page.Width ? (int)r.Width : page.Width,
						Height = r.Bottom >= page.Height ? (int)r.Height : page.Height,
						GridStep = page.Drawing.GridStep,
					};
					extraCommand = new PagePropertiesCommand(editor, page, extraHandler, prop);
				}
				extraCommand.DoExecute();
			}
		}
	}
}

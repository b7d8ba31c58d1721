/*
 * Undoable change of a page's name, width, height and its drawing's grid step. The constructor
 * snapshots the current four values and keeps the caller's PageProps as the target. Execute copies
 * the target onto the page and Cancel copies the snapshot back, each raising the handler with the
 * executed flag. Outer only holds a shape with two offsets.
 */
using System;
using Drawio.Res;

namespace Drawio.Commands {
	class PageProps {
		public string Name;
		public int Width;
		public int Height;
		public int GridStep;
	}

	class Outer {
		public Shape shape;
		public double offx;
		public double offy;
	}

	/// <summary>
	/// Page Properties Command
	/// </summary>
	class PagePropertiesCommand : Command {
		Page page;
		EventHandler<PageEventArgs> handler;
		PageProps _new;
		PageProps _org;
		bool executed;

		public PagePropertiesCommand(DrawingEditor editor, Page page, EventHandler<PageEventArgs> handler, PageProps props)
				: base(editor) {
			if (page == null) {
				throw new ArgumentNullException("page");
			}
			this.page = page;
			this.handler = handler;
			_new = props;
			// The snapshot is taken at construction, so Cancel always returns to the values from
			// before this command, however often Execute has run.
			_org = new PageProps {
				Name = page.Name,
				Width = page.Width,
				Height = page.Height,
				GridStep = page.Drawing.GridStep,
			};
		}

		public override string Title { get { return Resource.CmdPageProperties; } }

		protected override void Cancel() {
			executed = false;
			page.Name = _org.Name;
			page.Width = _org.Width;
			page.Height = _org.Height;
			page.Drawing.GridStep = _org.GridStep;
			handler?.Invoke(editor, new PageEventArgs(page, null, executed));
		}

		protected override void Execute() {
			executed = true;
			page.Name = _new.Name;
			page.Width = _new.Width;
			page.Height = _new.Height;
			page.Drawing.GridStep = _new.GridStep;
			handler?.Invoke(editor, new PageEventArgs(page, null, executed));
			editor.IsModified = true;
		}
	}
}

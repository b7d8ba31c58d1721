/*
 * Undoable page rename. The constructor keeps the current name as the old title. Execute sets the
 * new title and Cancel puts the old one back, each raising the handler with the page and the
 * executed flag.
 */
using System;
using Drawio.Res;
namespace Drawio.Commands {
	public sealed class RenamePageCommand : Command {
		Page page;
		EventHandler<PageEventArgs> handler;
		readonly string newTittle;
		readonly string oldTittle;
		bool executed;
		public RenamePageCommand(DrawingEditor editor, Page page, string new_tittle, EventHandler<PageEventArgs> handler)
				: base(editor) {
			this.page = page ?? throw new ArgumentNullException("page");
			this.newTittle = new_tittle;
			this.oldTittle = page.Name;
			this.handler = handler;
		}

		public override string Title { get { return Resource.RenamePage; } }
		protected override void Cancel() {
			executed = false;
			page.Name = oldTittle;
			handler?.Invoke(editor, new PageEventArgs(page, page, executed));
		}

		protected override void Execute() {
			executed = true;
			page.Name = newTittle;
			handler?.Invoke(editor, new PageEventArgs(page, page, executed));
		}
	}
}

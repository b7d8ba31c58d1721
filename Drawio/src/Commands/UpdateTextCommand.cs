/*
 * Undoable text edit that also resizes the text shape to fit. The constructor rejects empty text,
 * saves the old text and size, and measures the new text once with the given TextMeter and the
 * shape's font. Execute applies the new text and the measured size, and Cancel restores the old
 * ones. Both call InitPins before raising the handler.
 */
using System;
using Drawio.Res;
using Drawio.Shapes;

namespace Drawio.Commands {
	/// <summary>
	///  TextShape Edit Text Command
	///  edit text content
	///  set the boundaries of the element
	/// </summary>
	class UpdateTextCommand : Command {
		TextShape shape;
		string newText;
		string oldText;
		readonly TextMeter meter;
		EventHandler<TextEventArgs> handler;
		Page page;
		readonly double oldWidth, oldHeight;
		readonly Rect textSize;

		public UpdateTextCommand(DrawingEditor editor, TextShape shape, string newText, TextMeter meter, EventHandler<TextEventArgs> handler)
				: base(editor) {
			if (string.IsNullOrEmpty(newText)) {
				throw new ArgumentNullException("newText");
			}
			this.shape = shape ?? throw new ArgumentNullException("shape");
			this.newText = newText;
			this.meter = meter ?? throw new ArgumentNullException("meter");
			this.handler = handler;
			page = editor.ActivePage;
			oldText = shape.text;
			oldWidth = shape.Width;
			oldHeight = shape.Height;
			// Measured once here, so every redo reuses this size even if the shape's font changes
			// later.
			textSize = meter (newText, shape.font);
		}
		#region ICommand
		public override string Title { get { return Resource.ChangeText; } }

		protected override void Cancel() {
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			shape.text = oldText;
			shape.Width = oldWidth;
			shape.Height = oldHeight;
			// InitPins runs after Width and Height are set, so it sees the restored size.
			shape.InitPins();
			handler?.Invoke(editor, new TextEventArgs(shape));
		}

		protected override void Execute() {
			if (editor.ActivePage != page) {
				editor.ActivePage = page;
			}
			shape.text = newText;
			shape.Width = textSize.Width;
			shape.Height = textSize.Height;
			shape.InitPins();
			handler?.Invoke(editor, new TextEventArgs(shape));
		}
		#endregion
	}
}

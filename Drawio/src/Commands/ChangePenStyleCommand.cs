/*
 * Changes the line type of the pens of a set of shapes as one undoable step. It captures the old
 * pens at construction the same way the colour command does. Unlike that command, one callback is
 * used for both directions. Execute hands it the new style and Cancel hands it the restored one,
 * and both raise the handler with args.Executed set to match.
 */
using Drawio.Media;
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using res = Drawio.Res.Resource;

namespace Drawio.Commands
{
    public class ChangePenStyleCommand : Command
    {
        readonly LineType style;
        EventHandler<PenEventArgs> handler;
        readonly Page page;
        bool executed;
        readonly Action<LineType> callback;
        PenEventArgs args = new PenEventArgs();

        public ChangePenStyleCommand(DrawingEditor editor,
            List<Shape> shapes, LineType style,
            EventHandler<PenEventArgs> handler,
            Action<LineType> callback) : base(editor)
        {
            this.style = style;
            this.handler = handler;
            this.callback = callback;

            page = editor.ActivePage;

            // Only shapes that have a pen are recorded. Each gets a new Pen holding its current
            // LineType for Cancel. A duplicate shape in the list makes Dictionary.Add throw.
            args.OldPens = new Dictionary<Shape, Pen>();
            foreach (Shape s in shapes)
                if (s.Pen != null)
                    args.OldPens.Add(s, new Pen(s.Pen));
        }

        public override string Title => res.PenStyleChanged;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            foreach (var kv in args.OldPens)
                kv.Key.SetPenStyle(kv.Value.LineType);
            // Reports the LineType of the last recorded entry to the callback. Last() throws if no
            // shape had a pen.
            callback?.Invoke(args.OldPens.Last().Value.LineType);

            args.Executed = executed;
            handler?.Invoke(editor, args);
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            foreach (var kv in args.OldPens)
                kv.Key.SetPenStyle(style);
            callback?.Invoke(style);

            args.Executed = executed;
            handler?.Invoke(editor, args);
            // Cancel does not reset IsModified.
            editor.IsModified = true;
        }
    }
}

/*
 * Recolours the pens of a set of shapes as one undoable step. The constructor records a pen for
 * each shape that has one in args.OldPens. Execute applies the new colour to every recorded shape,
 * and Cancel puts back each shape's saved colour. Both first switch back to the page that was
 * active when the command was built. Each then passes the applied colour to its control callback
 * and raises the handler with args, whose Executed flag tells listeners which direction ran.
 */
using Drawio.Media;
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using res = Drawio.Res.Resource;

namespace Drawio.Commands
{
    public class ChangePenColorCommand : Command
    {
        readonly Color color;
        EventHandler<PenEventArgs> handler;
        readonly Page page;
        bool executed;
        readonly Action<Color> execForControl;
        readonly Action<Color> cancelForControl;
        PenEventArgs args = new PenEventArgs();

        public ChangePenColorCommand(DrawingEditor editor,
            List<Shape> shapes, Color color,
            EventHandler<PenEventArgs> handler,
            Action<Color> execForControl,
            Action<Color> cancelForControl) : base(editor)
        {
            this.color = color;
            this.handler = handler;
            this.execForControl = execForControl;
            this.cancelForControl = cancelForControl;

            page = editor.ActivePage;

            // Shapes with a null Pen are skipped, so they are never recoloured or restored. Each
            // entry stores a new Pen built from the shape's pen, which keeps the colour to
            // restore. A shape listed twice in shapes makes Dictionary.Add throw.
            args.OldPens = new Dictionary<Shape, Pen>();
            foreach (Shape s in shapes)
                if (s.Pen != null)
                    args.OldPens.Add(s, new Pen(s.Pen));
        }

        public override string Title => res.PenColorChanged;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            foreach (var kv in args.OldPens)
                kv.Key.SetPenColor(kv.Value.Color);
            // The control is given the old colour of the last entry in dictionary enumeration
            // order. This expects at least one recorded pen, since Last() throws on an empty
            // dictionary.
            cancelForControl?.Invoke(args.OldPens.Last().Value.Color);

            args.Executed = executed;
            handler?.Invoke(editor, args);
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            foreach (var kv in args.OldPens)
                kv.Key.SetPenColor(color);
            execForControl?.Invoke(color);
            args.Executed = executed;
            handler?.Invoke(editor, args);
            // Only Execute sets the modified flag; Cancel leaves it as it is.
            editor.IsModified = true;
        }
    }
}

/*
 * Sets the pen thickness of a set of shapes as one undoable step. The constructor records a new
 * Pen for each shape that has one. Execute writes the single thick value to every recorded shape,
 * and Cancel restores each shape's own saved thickness. Both first reactivate the page captured at
 * construction. They then notify their own control callback and the handler, with args.Executed
 * telling which way the change went.
 */
using Drawio.Media;
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;
using res = Drawio.Res.Resource;

namespace Drawio.Commands
{
    public class ChangePenThicknessCommand : Command
    {
        /// <summary>
        /// One value applied to all shapes. Shapes whose thicknesses differed before Execute still
        /// get their individual values back on Cancel.
        /// </summary>
        readonly double thick;
        EventHandler<PenEventArgs> handler;
        readonly Page page;
        bool executed;
        readonly Action<double> execForControl;
        readonly Action<double> cancelForControl;
        PenEventArgs args = new PenEventArgs();

        public ChangePenThicknessCommand(DrawingEditor editor,
            List<Shape> shapes, double thick,
            EventHandler<PenEventArgs> handler,
            Action<double> execForControl,
            Action<double> cancelForControl) : base(editor)
        {
            this.thick = thick;
            this.handler = handler;
            this.execForControl = execForControl;
            this.cancelForControl = cancelForControl;

            page = editor.ActivePage;

            // The recorded pens are the only source Cancel uses, so a shape without a pen is left
            // out of both directions. A duplicate shape makes Dictionary.Add throw.
            args.OldPens = new Dictionary<Shape, Pen>();
            foreach (Shape s in shapes)
                if (s.Pen != null)
                    args.OldPens.Add(s, new Pen(s.Pen));
        }

        public override string Title => res.PenThickChanged;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            foreach (var kv in args.OldPens)
                kv.Key.SetPenThickness(kv.Value.Thickness);
            // Only one value can go to the control, so it gets the old thickness of the last
            // entry. Last() throws when no shape had a pen.
            cancelForControl?.Invoke(args.OldPens.Last().Value.Thickness);

            args.Executed = executed;
            handler?.Invoke(editor, args);
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            foreach (var kv in args.OldPens)
                kv.Key.SetPenThickness(thick);
            execForControl?.Invoke(thick);

            args.Executed = executed;
            handler?.Invoke(editor, args);
            // The modified flag is raised on every Execute, including redo, and left untouched by
            // Cancel.
            editor.IsModified = true;
        }
    }
}

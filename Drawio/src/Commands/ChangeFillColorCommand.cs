/*
 * Undoable fill colour change for a list of shapes. The constructor records, in a shared
 * FillEventArgs, a Fill built from each shape's current fill. Execute sets the new colour on every
 * recorded shape and Cancel restores each one's recorded colour. Both also report a colour through
 * the optional changed callback and pass the same args object to the handler with Executed
 * updated.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drawio.Commands
{
    public class ChangeFillColorCommand : Command
    {
        private readonly Color color;
        private EventHandler<FillEventArgs> handler;
        private readonly Page page;
        private bool executed;
        private readonly Action<Color> changed;
        private FillEventArgs args = new FillEventArgs();

        public ChangeFillColorCommand(DrawingEditor editor, List<Shape> shapes, Color color,
                                      EventHandler<FillEventArgs> handler, Action<Color> changed) : base(editor)
        {
            this.color = color;
            this.handler = handler;
            page = editor.ActivePage;
            this.changed = changed;
            args.OldFills = new Dictionary<Shape, Fill>();
            // OldFills is keyed by shape, so a shape listed twice throws ArgumentException here.
            foreach (Shape sh in shapes) args.OldFills.Add(sh, new Fill(sh.Fill));
        }

        public override string Title => Res.Resource.FillColorChanged;
        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFills) item.Key.SetFillColor(item.Value.Color);
            // After an undo the callback receives a single colour, the recorded colour of the last
            // entry in OldFills, not one per shape.
            changed?.Invoke(args.OldFills.Last().Value.Color);
            args.Executed = executed;
            handler?.Invoke(editor, args);
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var item in args.OldFills) item.Key.SetFillColor(color);
            changed?.Invoke(color);
            args.Executed = executed;
            handler?.Invoke(editor, args);
            editor.IsModified = true;
        }
    }
}

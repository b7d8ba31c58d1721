/*
 * Moves one point of a line shape to a new position as an undoable step. The constructor stores
 * the new point and the point's current position, taking the shape's rotation into account.
 * Execute and Cancel call Change with the same id and one of the two points. Both reactivate the
 * captured page and raise the handler with the selection taken at construction.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    class ModifyLineCommand : Command
    {
        readonly LineShape shape;
        readonly _Point p;
        readonly _Point prev;
        readonly int id;
        readonly Page page;
        readonly List<Shape> prevSelected;
        readonly EventHandler<ShapeEventArgs> handler;
        bool executed;

        public ModifyLineCommand(DrawingEditor editor, LineShape shape, _Point p, int id, EventHandler<ShapeEventArgs> handler) : base(editor)
        {
            this.shape = shape ?? throw new ArgumentNullException("shape");
            this.p = p;
            // The stored old point is a copy of points[id]. If the shape is rotated, it is turned
            // by Angle about the pin at (X+PinX, Y+PinY), so the rotated position is saved, not
            // the raw entry.
            this.prev = new _Point(shape.points[id]);
            if (shape.Angle != 0)
                prev = Shape.RotatePoint(prev, new _Point(shape.X + shape.PinX, shape.Y + shape.PinY), shape.Angle);
            this.id = id;
            this.prevSelected = new List<Shape>(editor.selected);
            this.handler = handler;

            page = editor.ActivePage;
        }

        public override string Title => Res.Resource.LineChanged;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            shape.Change(id, prev);
            // The handler gets the selection from construction in both directions; this command
            // does not change the selection, and neither method sets IsModified.
            handler?.Invoke(editor, new ShapeEventArgs(shape, prevSelected, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            shape.Change(id, p);
            handler?.Invoke(editor, new ShapeEventArgs(shape, prevSelected, executed));
        }
    }
}

/*
 * Undoable insertion of one point into a line shape. Execute adds point p at position id through
 * the line's Add, and Cancel removes the same point by value through Remove. Both report to the
 * handler with the selection captured at construction. Neither changes the selection or sets the
 * modified flag.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    internal class AddPointToLineCommand : Command
    {
        private readonly LineShape shape;
        private readonly _Point p;
        /// <summary>
        /// Position handed to LineShape.Add; how it is interpreted is up to that method.
        /// </summary>
        private readonly int id;
        private readonly Page page;
        private readonly List<Shape> prevSelected;
        private readonly EventHandler<ShapeEventArgs> handler;
        private bool executed;

        public AddPointToLineCommand(DrawingEditor editor, LineShape shape, _Point p, int id, EventHandler<ShapeEventArgs> handler) : base(editor)
        {
            this.shape = shape ?? throw new ArgumentNullException(nameof(shape));
            this.p = p;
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
            shape.Remove(p);
            handler?.Invoke(editor, new ShapeEventArgs(shape, prevSelected, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            shape.Add(id, p);
            handler?.Invoke(editor, new ShapeEventArgs(shape, prevSelected, executed));
        }
    }
}

/*
 * Undoable addition of a single shape to the page that was active at construction. Execute appends
 * the shape and makes it the only selection. Cancel removes it and clears the selection. Both hand
 * the earlier selection to the handler.
 */
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    public class AddShapeCommand : Command
    {
        private readonly Shape shape;
        private readonly Page page;
        private readonly List<Shape> prevSelected;
        private readonly EventHandler<ShapeEventArgs> handler;
        private bool executed;

        public AddShapeCommand(DrawingEditor editor, Shape shape, EventHandler<ShapeEventArgs> handler) : base(editor)
        {
            this.shape = shape ?? throw new ArgumentNullException(nameof(shape));
            // Copy of the selection before the add, passed to the handler on both Execute and
            // Cancel.
            prevSelected = new List<Shape>(editor.selected);
            this.handler = handler;
            page = editor.ActivePage;
        }

        public override string Title
        {
            get
            {
                // Matches the exact runtime type name. A subclass with another name, for example
                // one derived from RectShape, falls through to the generic AddShape title.
                switch (shape.GetType().Name)
                {
                    case "ConnShape": return Res.Resource.AddConnector;
                    case "ElliShape": return Res.Resource.AddEllipse;
                    case "JackShape": return Res.Resource.AddJack;
                    case "LineShape": return Res.Resource.AddLine;
                    case "RectShape": return Res.Resource.AddRectangle;
                    case "TextShape": return Res.Resource.AddText;
                    case "GridShape": return Res.Resource.AddGrid;
                    default: return Res.Resource.AddShape;
                }
            }
        }

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;
            page.Shapes.Remove(shape);
            editor.selected.Clear();
            handler?.Invoke(editor, new ShapeEventArgs(shape, prevSelected, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            // The shape goes at the end of the page's shape list, whereas AddJackCommand inserts
            // after a parent.
            page.Shapes.Add(shape);
            editor.selected.Clear();
            editor.selected.Add(shape);
            handler?.Invoke(editor, new ShapeEventArgs(shape, prevSelected, executed));
            editor.IsModified = true;
        }
    }
}

/*
 * Moves the selected shapes by a fixed offset as an undoable step. The constructor copies the
 * selection and builds a deep list of the selection plus related shapes. Execute moves each
 * selected shape by (dx, dy) and Cancel by the negated offset, each passing the whole selection to
 * Move. Both reselect the moved shapes and tell the handler the offset they applied.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;

namespace Drawio.Commands
{
    class MoveShapesCommand : Command
    {
        readonly List<Shape> _selList;
        readonly List<Shape> _deepList;
        readonly double _dx;
        readonly double _dy;
        readonly Page page;
        readonly EventHandler<ShapesMoveEventArgs> _handler;
        bool executed;

        public MoveShapesCommand(DrawingEditor editor, List<Shape> selList, double dx, double dy, EventHandler<ShapesMoveEventArgs> handler) : base(editor)
        {
            if (selList == null) throw new ArgumentNullException("selList");

            _selList = new List<Shape>();
            selList.ForEach(s => _selList.Add(s));
            _dx = dx;
            _dy = dy;
            _handler = handler;

            page = editor.ActivePage;

            // The deep list starts with the selected shapes and FillDeepList adds more; it is only
            // passed on to the handler, while movement goes through Move on the selection.
            _deepList = new List<Shape>(_selList);
            _selList.ForEach(s => s.FillDeepList(_selList, _deepList));
        }

        public override string Title => Res.Resource.MoveShapes;

        protected override void Cancel()
        {
            executed = false;
            if (editor.ActivePage != page) editor.ActivePage = page;

            // The offset is reversed, so dx=10, dy=-5 becomes a move of (-10, 5), and the handler
            // gets those negated values.
            _selList.ForEach(s => s.Move(-_dx, -_dy, _selList));
            editor.selected.Clear();
            _selList.ForEach(s => editor.selected.Add(s));
            _handler?.Invoke(editor, new ShapesMoveEventArgs(_selList, _deepList, -_dx, -_dy, executed));
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;

            _selList.ForEach(s => s.Move(_dx, _dy, _selList));
            // The selection is reset to the moved shapes in both directions, whatever was selected
            // in between.
            editor.selected.Clear();
            _selList.ForEach(s => editor.selected.Add(s));
            _handler?.Invoke(editor, new ShapesMoveEventArgs(_selList, _deepList, _dx, _dy, executed));
            editor.IsModified = true;
        }
    }
}

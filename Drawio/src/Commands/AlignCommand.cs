/*
 * Undoable alignment of a set of shapes along one edge or centre line. The constructor drops
 * connectors and jacks and builds a deep list for listeners. It then computes, once and from
 * current bounds, a per-shape offset toward a reference shape. Execute moves each shape by its
 * offset and Cancel moves it back by the negated offset. The reference is the first shape when
 * oneByOne is set, otherwise the extreme shape in the chosen direction. Because the offsets are
 * fixed at construction, a redo repeats exactly the same movement.
 */
using Drawio.Shapes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drawio.Commands
{
    internal class AlignCommand : Command
    {
        /// <summary>
        /// Per-shape displacement filled in by the Do* methods. A shape that appears twice in the
        /// input list makes Add throw ArgumentException.
        /// </summary>
        private readonly Dictionary<Shape, _Point> offsets = new Dictionary<Shape, _Point>();
        private readonly EventHandler<ShapesEventArgs> handler;
        private readonly Alignment alignment;
        private readonly Page page;
        private readonly List<Shape> shapes;
        private readonly List<Shape> deepList;
        private bool executed;
        private readonly bool oneByOne;

        public AlignCommand(DrawingEditor editor, List<Shape> shapes, Alignment alignment,
            EventHandler<ShapesEventArgs> handler, bool oneByOne)
            : base(editor)
        {
            if (shapes == null)
                throw new ArgumentNullException(nameof(shapes));
            this.shapes = new List<Shape>();
            foreach (var sh in shapes)
            {
                // Connectors and jacks are skipped before any offsets are computed, so they get no
                // offset of their own.
                if (sh is ConnShape || sh is JackShape) continue;
                this.shapes.Add(sh);
            }

            this.handler = handler;
            page = editor.ActivePage;
            this.alignment = alignment;
            this.oneByOne = oneByOne;
            // Starts as the filtered shapes; each shape then gets FillDeepList with both lists,
            // and the result goes to listeners as Deeps.
            deepList = new List<Shape>(this.shapes);
            this.shapes.ForEach(s => s.FillDeepList(this.shapes, deepList));

            switch (alignment)
            {
                // An unknown alignment leaves offsets empty, so Execute only notifies the handler
                // and marks the drawing modified.
                default: return;
                case Alignment.ToTop: DoTop(); break;
                case Alignment.ToVert: DoVert(); break;
                case Alignment.ToBottom: DoBottom(); break;
                case Alignment.ToLeft: DoLeft(); break;
                case Alignment.ToHorz: DoHorz(); break;
                case Alignment.ToRight: DoRight(); break;
            }
        }

        public override string Title => Res.Resource.Alignment;

        protected override void Cancel()
        {
            // With this guard, an undo that has no prior Execute does nothing instead of moving
            // shapes backward.
            if (executed)
            {
                if (editor.ActivePage != page) editor.ActivePage = page;
                foreach (var d in offsets)
                    d.Key.Move(-d.Value.x, -d.Value.y, shapes);
                handler?.Invoke(editor, new ShapesEventArgs { Shapes = shapes, Deeps = deepList, ByOne = oneByOne });
                executed = false;
            }
        }

        protected override void Execute()
        {
            executed = true;
            if (editor.ActivePage != page) editor.ActivePage = page;
            foreach (var d in offsets)
                d.Key.Move(d.Value.x, d.Value.y, shapes);
            handler?.Invoke(editor, new ShapesEventArgs { Shapes = shapes, Deeps = deepList, ByOne = oneByOne });
            editor.IsModified = true;
        }

        #region Aligners
        private void DoLeft()
        {
            // Example: bound X values of 10 and 40, with the leftmost as reference, give left_x 10
            // and offsets 0 and -30.
            var sh = oneByOne ? shapes[0] : Left;
            var left_x = editor.ActialBoundPosition(sh).X;
            shapes.ForEach(s => offsets.Add(s, new _Point(left_x - editor.ActialBoundPosition(s).X, 0)));
        }
        private void DoTop()
        {
            var sh = oneByOne ? shapes[0] : Top;
            var bound = editor.ActialBoundPosition(sh);
            var top_y = bound.Y;
            shapes.ForEach(s => offsets.Add(s, new _Point(0, top_y - editor.ActialBoundPosition(s).Y)));
        }
        private void DoHorz()
        {
            var left = oneByOne ? shapes[0] : Left;
            var right = oneByOne ? shapes[0] : Right;
            var start = editor.ActialBoundPosition(left).X;
            var bound = editor.ActialBoundPosition(right);
            var end = bound.X + bound.Width;
            // Example: a reference left X of 0 and a right shape at X 100 with width 50 give end
            // 150 and middle 75. A shape at X 20 with width 30 has its centre at 35 and gets
            // offset 40.
            var middle = (start + end) / 2.0;
            shapes.ForEach(s =>
            {
                var _bound = editor.ActialBoundPosition(s);
                offsets.Add(s, new _Point(middle - (_bound.X + _bound.Width / 2.0), 0));
            });
        }
        private void DoVert()
        {
            var top = oneByOne ? shapes[0] : Top;
            var bottom = oneByOne ? shapes[0] : Bottom;
            var start = editor.ActialBoundPosition(top).Y;
            var bound = editor.ActialBoundPosition(bottom);
            var end = bound.Y + bound.Height;
            // Same as DoHorz on the Y axis: each shape's vertical centre moves onto the midpoint
            // of the reference span.
            var middle = (start + end) / 2.0;
            shapes.ForEach(s =>
            {
                var _bound = editor.ActialBoundPosition(s);
                offsets.Add(s, new _Point(0, middle - (_bound.Y + _bound.Height / 2.0)));
            });
        }
        private void DoRight()
        {
            var sh = oneByOne ? shapes[0] : Right;
            Rect rig_bound = editor.ActialBoundPosition(sh);
            shapes.ForEach(s =>
            {
                var _bound = editor.ActialBoundPosition(s);
                // Moves each right edge onto the reference right edge. For example, a reference
                // ending at 150 and a shape ending at 90 give an offset of 60.
                offsets.Add(s, new _Point(rig_bound.X + rig_bound.Width - (_bound.X + _bound.Width), 0));
            });
        }
        private void DoBottom()
        {
            var sh = oneByOne ? shapes[0] : Bottom;
            Rect bot_bound = editor.ActialBoundPosition(sh);
            shapes.ForEach(s =>
            {
                var _bound = editor.ActialBoundPosition(s);
                // Bottom-edge counterpart of DoRight, with the offset applied only on Y.
                offsets.Add(s, new _Point(0, bot_bound.Y + bot_bound.Height - (_bound.Y + _bound.Height)));
            });
        }
        #endregion Aligners

        /// <summary>
        /// Reference pickers used when oneByOne is false. Top and Left rank by near edge, and
        /// Bottom and Right rank by far edge.
        /// </summary>
        private Shape Top => shapes.OrderBy(s => s.Y).FirstOrDefault();
        private Shape Bottom => shapes.OrderByDescending(s => s.Y + s.Height).FirstOrDefault();
        private Shape Left => shapes.OrderBy(s => s.X).FirstOrDefault();
        private Shape Right => shapes.OrderByDescending(s => s.X + s.Width).FirstOrDefault();
    }
}

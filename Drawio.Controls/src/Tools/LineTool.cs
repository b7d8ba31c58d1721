/*
 * Draws and edits straight lines. Draw shows a two-point Polyline preview while dragging, and on
 * release it either creates a line or treats a short drag as a click. Build extends the selected
 * line at one end using the same preview. FinishSize and Size handle handle drags, changing single
 * points when the Line tool is active and resizing the whole line otherwise. Start adds the
 * preview to the canvas and Stop removes it, so the two must come in pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools
{
    internal sealed class LineTool : Tool
    {
        /// <summary>
        /// Preview polyline shared by Draw and Build. Its point list is emptied after each Stop.
        /// </summary>
        private Polyline charact;
        /// <summary>
        /// Index of the preview point that Build moves with the cursor.
        /// </summary>
        private int iLast;

        public LineTool(Driver driver) : base(driver)
        {
            charact = new Polyline {Stroke = Brushes.Black};
        }

        public override Cursor Cursor
        {
            get { return Resource.crLine; }
        }

        public override Type ShapeType
        {
            get { return typeof(LineShape); }
        }

        public override DrawTool DrawTool
        {
            get { return DrawTool.Line; }
        }

        public override void Draw(DrawState state, double x, double y)
        {
            // Both coordinates are snapped with Arrange, whereas the jump tools use ArrangeMiddle
            // for y.
            editor.Arrange(ref x);
            editor.Arrange(ref y);

            if (state == DrawState.Start)
            {
                if (charact.Points.Count > 0)
                    charact.Points.Clear();
                // The two points start out equal. The first stays at the press point and the
                // second is moved by Resume.
                charact.Points.Add(new Point(x, y));
                charact.Points.Add(new Point(x, y));

                canvas.Children.Add(charact);
            }
            else if (state == DrawState.Resume)
            {
                charact.Points[1] = new Point(x, y);
            }
            else if (state == DrawState.Stop)
            {
                canvas.Children.Remove(charact);
                var pts = charact.Points;

                var rect = Rect.Normalize(pts[0].X, pts[0].Y, pts[1].X, pts[1].Y, driver.IsShiftKeyPressed);

                // The drag counts as a click only when both sides are below the grid step. A
                // rectangle 50 wide and 0 high with grid step 10 fails that test and becomes a
                // line, so horizontal and vertical lines are kept.
                if ((rect.Width < driver.editor.GridStep) && (rect.Height < driver.editor.GridStep))
                    MarkShapeUnderCursor(x, y);
                else
                    driver.editor.DrawLine(new[] { pts[0].X, pts[0].Y, pts[1].X, pts[1].Y });

                charact.Points.Clear();
            }
        }

        public override void Build(DrawState state, double x, double y)
        {
            // Build works on the first selected shape. A shape that is not a line throws
            // ArgumentException, and an empty selection makes First throw
            // InvalidOperationException.
            var line = (editor.Selected.First() as LineShape) ?? throw new ArgumentException();
            editor.Arrange(ref x);
            editor.Arrange(ref y);

            if (state == DrawState.Start)
            {
                if (charact.Points.Count > 0)
                    charact.Points.Clear();
                line.points.ForEach(p => charact.Points.Add(new Point(p.x, p.y)));
                // BuildFromId 0 grows the line from its first point, so the cursor point is
                // prepended at index 0. Any other id appends the cursor point, and iLast =
                // points.Count is then its index; for example, it is 3 for a 3-point line.
                if (BuildFromId == 0)
                {
                    iLast = 0;
                    charact.Points.Insert(0, new Point(x, y));
                }
                else
                {
                    iLast = line.points.Count;
                    charact.Points.Add(new Point(x, y));
                }

                canvas.Children.Add(charact);
            }
            else if (state == DrawState.Resume)
            {
                charact.Points[iLast] = new Point(x, y);
            }
            else if (state == DrawState.Stop)
            {
                canvas.Children.Remove(charact);
                // The editor receives the snapped end point and the same end id. The preview
                // itself never changes the line.
                driver.editor.BuildLine(new _Point(x, y), BuildFromId);
                charact.Points.Clear();
            }
        }

        internal override void FinishSize(Shape shape, int id, double dx, double dy,
            double x, double y)
        {
            // With the Line tool, a handle drag ends in ModifyLine with the snapped cursor point.
            // Any other tool scales the selection by dx, dy. Both branches use marker.CurrentId
            // rather than the id argument.
            if (driver.DrawTool == DrawTool.Line)
            {
                driver.Arrange(ref x);
                driver.Arrange(ref y);
                editor.ModifyLine(new _Point(x, y), marker.CurrentId);
            }
            else
            {
                editor.SizeSelected(marker.CurrentId, dx, dy);
            }
        }

        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y)
        {
            // Only Resume does anything here; Start and Stop leave the shape alone.
            if (state == DrawState.Resume)
            {
                var line = (shape as LineShape) ?? throw new ArgumentException("shape");
                // Handles that the line reports as not resizable are ignored.
                if (line.IsResizable(id) == false)
                    return;

                if (driver.DrawTool == DrawTool.Line)
                {
                    // With the Line tool, CalculateChange gives the new points for this handle and
                    // only the render is updated. Children are not touched.
                    var pts = line.CalculateChange(id, dx, dy);
                    render.LineUpdate(line, pts);
                }
                else
                {
                    _Point offset;
                    List<_Point> pts;
                    // Under other tools, CalculateSize yields the new bound, which children
                    // receive through SizeFromParent, along with the point list that is rendered.
                    var bound = line.CalculateSize(id, dx, dy, out offset, out pts);
                    shape.Childs?.ForEach(c => driver.ToolFor(c).SizeFromParent(state, c, bound, id));
                    render.LineUpdate(line, pts);
                }
            }
        }
        
        public override void SizeFromGroup(DrawState state, Shape shape, List<Rect> bounds, int id, _Point offset, Rect oldBound,
            _Point center, _Point org)
        {
            var line = (shape as LineShape) ?? throw new ArgumentException("shape");
            // The last entry of bounds is the enclosing group's new bound.
            Rect groupBound = bounds[bounds.Count - 1];
            Rect bound = shape.CalculateSizeFromBound(groupBound, id, oldBound, offset.x, offset.y, true);

            var pts = new List<_Point>();
            // The points are copied, so PointsFromGroupBound adjusts the copy instead of
            // line.points.
            line.points.ForEach(p => pts.Add(new _Point(p.x, p.y)));
            line.PointsFromGroupBound(groupBound, oldBound, id, pts);

            // The caller's list grows by one entry, so afterwards its last entry is this line's
            // bound rather than the group's.
            bounds.Add(bound);
            render.LineUpdate(line, pts, bounds);
        }
    }
}

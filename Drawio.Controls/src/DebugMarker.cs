/*
 * Draws small square handles on a WPF Canvas at the key points of one selected shape, for
 * debugging. Select clears any earlier handles, then passes the shape to a nested visitor. The
 * visitor's Visit overloads work out handle positions for each shape type: the four corners of a
 * bounding box for box-like shapes, every point for lines, and segment midpoints for connectors.
 * Each position becomes a MarkerAnchor, which AddAnchor turns into a Rectangle on the canvas. The
 * anchors and addedElements lists are shared state, so UnselectAll can remove exactly the
 * rectangles this instance added.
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
using Drawio.Widgets;

namespace Drawio
{
    public class DebugMarker
    {
        private readonly Canvas canvas;
        private readonly Visitor visitor;
        private readonly List<MarkerAnchor> anchors = new List<MarkerAnchor>();
        /// <summary>
        /// Holds only the rectangles this instance put on the canvas, so clearing them leaves every
        /// other canvas child in place.
        /// </summary>
        private readonly List<UIElement> addedElements = new List<UIElement>();

        public DebugMarker(Canvas canvas)
        {
            // A null canvas is rejected here, so later calls to canvas.Children can rely on it.
            this.canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            // The visitor keeps a reference back to this instance, so its Visit methods can call
            // the private AddAnchor and MarkAnchors.
            visitor = new Visitor(this);
        }

        public void Select(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));
            // Clearing first keeps at most one shape's handles on screen, so repeated Select calls
            // do not pile them up.
            UnselectAll();
            SelectShape(shape);
        }

        public void UnselectAll()
        {
            // With nothing selected, both lists are empty and the call does nothing.
            anchors.Clear();
            foreach (var element in addedElements)
                canvas.Children.Remove(element);
            addedElements.Clear();
        }

        private void SelectShape(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));
            // Apply picks the Visit overload that matches the shape's concrete type.
            shape.Apply(visitor);
        }

        private void MarkAnchors(Shape master, Rect rect)
        {
            // Ids 0, 2, 4 and 6 mark the top-left, top-right, bottom-right and bottom-left corners
            // in clockwise order, and coordinates are truncated to int.
            AddAnchor(new MarkerAnchor(master, 0) { X = (int)rect.X, Y = (int)rect.Y });
            AddAnchor(new MarkerAnchor(master, 2) { X = (int)(rect.X + rect.Width), Y = (int)rect.Y });
            AddAnchor(new MarkerAnchor(master, 4) { X = (int)(rect.X + rect.Width), Y = (int)(rect.Y + rect.Height) });
            AddAnchor(new MarkerAnchor(master, 6) { X = (int)rect.X, Y = (int)(rect.Y + rect.Height) });
        }

        private void AddAnchor(MarkerAnchor anchor)
        {
            anchors.Add(anchor);
            // Subtracting half the size centres the square on the anchor point: with the default
            // Size 8, an anchor at (41,20) gets Left 37 and Top 16.
            int half = anchor.Size / 2;
            var rectangle = new Rectangle
            {
                Fill = AnchorFill,
                Stroke = new SolidColorBrush(MarkerAnchorStrokeColor),
                Width = anchor.Size,
                Height = anchor.Size,
                Cursor = Cursors.Arrow,
                DataContext = anchor
            };
            Canvas.SetLeft(rectangle, anchor.X - half);
            Canvas.SetTop(rectangle, anchor.Y - half);
            anchor.GuiShape = rectangle;
            addedElements.Add(rectangle);
            canvas.Children.Add(rectangle);
        }

        /// <summary>
        /// Added to width and height before corners are computed, so the right and bottom handles
        /// sit one pixel further out.
        /// </summary>
        private static readonly int Arranged = 1;
        private static readonly Brush AnchorFill = Brushes.Red;
        private static readonly Color MarkerAnchorStrokeColor = Colors.Black;

        private class MarkerAnchor
        {
            public Shape Master { get; set; }
            public int Id { get; set; }
            public int Size { get; set; } = 8;
            public int X { get; set; }
            public int Y { get; set; }
            public object GuiShape { get; set; }

            public MarkerAnchor(Shape master, int id)
            {
                Master = master;
                Id = id;
            }
        }

        private class Visitor: IShapeVisitor
        {
            private readonly DebugMarker marker;

            public Visitor(DebugMarker marker)
            {
                this.marker = marker;
            }

            public void Visit(ArcShape shape, params object[] list)
            {
            }

            public void Visit(ConnShape shape, params object[] list)
            {
                List<_Point> points;
                // A second extra argument, if given, replaces the connector's own points; it is
                // cast to List<_Point>, so any other type throws.
                if (list.Count() > 1)
                    points = (List<_Point>)list[1];
                else
                    points = shape.points;
                // Walks consecutive point pairs, so a connector with fewer than two points gets no
                // handles.
                for (int step = 1; step < points.Count; ++step)
                {

                    _Point mp = null;
                    {
                        var p0 = points[step - 1];
                        var p1 = points[step];
                        // Segments whose two ends are equal are skipped and get no handle.
                        if (!p0.Eq(p1))
                        {
                            // Vertical segment: both branches give the same midpoint, e.g. (5,10)
                            // to (5,30) gives (5,20); a horizontal segment (0,7) to (20,7) gives
                            // (10,7).
                            if (p0.x == p1.x)
                            {
                                if (p0.y > p1.y)
                                    mp = new _Point(p0.x, (p1.y + p0.y) / 2);
                                else
                                    mp = new _Point(p0.x, (p0.y + p1.y) / 2);
                            }
                            else if (p0.y == p1.y)
                            {
                                mp = new _Point((p0.x + p1.x) / 2, p0.y);
                            }

                            // The Id is the segment index, so the first segment's handle has Id 0.
                            marker.AddAnchor(new MarkerAnchor(shape, step - 1) { X = (int)mp.x, Y = (int)mp.y });
                        }
                    }

                }
            }

            public void Visit(ElliShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            public void Visit(GridShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            public void Visit(GroupShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            /// <summary>
            /// Adds no handles, like the arc, image, inv, jack and button overloads.
            /// </summary>
            public void Visit(HubShape shape, params object[] list)
            {
            }

            public void Visit(ImageShape shape, params object[] list)
            {
            }

            public void Visit(InvShape shape, params object[] list)
            {
            }

            public void Visit(JackShape shape, params object[] list)
            {
            }

            public void Visit(LineShape shape, params object[] list)
            {
                // Places one handle on each point, using the point's index as its Id; a
                // three-point line gets Ids 0, 1 and 2.
                foreach (var ss in shape.points.Select((p, idx) => new { p, idx }))
                {
                    marker.AddAnchor(new MarkerAnchor(shape, ss.idx) { X = (int)ss.p.x, Y = (int)ss.p.y });
                }
            }

            public void Visit(RectShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            public void Visit(TextShape shape, params object[] list)
            {
                // Uses MarkerBound rather than Bound, then widens it and marks corners the same
                // way MarkAnchors does.
                var rect = shape.MarkerBound;
                rect.Width += Arranged;
                rect.Height += Arranged;
                marker.AddAnchor(new MarkerAnchor(shape, 0) { X = (int)rect.X, Y = (int)rect.Y });
                marker.AddAnchor(new MarkerAnchor(shape, 2) { X = (int)(rect.X + rect.Width), Y = (int)rect.Y });
                marker.AddAnchor(new MarkerAnchor(shape, 4) { X = (int)(rect.X + rect.Width), Y = (int)(rect.Y + rect.Height) });
                marker.AddAnchor(new MarkerAnchor(shape, 6) { X = (int)rect.X, Y = (int)(rect.Y + rect.Height) });
            }

            public void Visit(JumpDstShape shape, params object[] list)
            {
                var rect = shape.Bound;
                rect.Width += Arranged;
                rect.Height += Arranged;
                marker.AddAnchor(new MarkerAnchor(shape, 0) { X = (int)rect.X, Y = (int)rect.Y });
                marker.AddAnchor(new MarkerAnchor(shape, 2) { X = (int)(rect.X + rect.Width), Y = (int)rect.Y });
                marker.AddAnchor(new MarkerAnchor(shape, 4) { X = (int)(rect.X + rect.Width), Y = (int)(rect.Y + rect.Height) });
                marker.AddAnchor(new MarkerAnchor(shape, 6) { X = (int)rect.X, Y = (int)(rect.Y + rect.Height) });
            }

            public void Visit(JumpSrcShape shape, params object[] list)
            {
                var rect = shape.Bound;
                rect.Width += Arranged;
                rect.Height += Arranged;
                marker.AddAnchor(new MarkerAnchor(shape, 0) { X = (int)rect.X, Y = (int)rect.Y });
                marker.AddAnchor(new MarkerAnchor(shape, 2) { X = (int)(rect.X + rect.Width), Y = (int)rect.Y });
                marker.AddAnchor(new MarkerAnchor(shape, 4) { X = (int)(rect.X + rect.Width), Y = (int)(rect.Y + rect.Height) });
                marker.AddAnchor(new MarkerAnchor(shape, 6) { X = (int)rect.X, Y = (int)(rect.Y + rect.Height) });
            }


            public void Visit(ButtonWidget shape, params object[] list)
            {
            }

            private void VisitBase(Shape shape, params object[] list)
            {
                // Example: X 10, Y 20, Width 30, Height 40 gives a 31 by 41 box with corners
                // (10,20), (41,20), (41,61) and (10,61).
                var rect = new Rect(shape.X, shape.Y,
                    shape.Width + Arranged, shape.Height + Arranged);
                marker.MarkAnchors(shape, rect);
            }

        }
    }
}

/*
 * Maintains the selection overlay drawn on a WPF Canvas: transparent frames laid over the bodies
 * of selected shapes, and small handle elements (anchors) at their resize, segment and rotation
 * points. Select and ReselectConnector clear the overlay with UnselectAll, then route each shape
 * through a private visitor, which picks per shape type which frame and anchors to build and
 * registers them through AddFrame and AddAnchor. Every element put on the canvas is also recorded
 * in addedElements, so the next UnselectAll can take it off again. HitAnchor and HitBody test a
 * pointer position against the current overlay, and Move and Size push changes through the same
 * visitor to keep frames in step with a dragged shape. Handle cursors come from a table indexed by
 * the shape's rotation sector and the anchor id.
 */
using Drawio.Shapes;
using Drawio.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Drawio
{
    /// <summary>
    /// Holds the overlay state for one canvas; the anchors, frames and addedElements lists describe
    /// the last selection until the next UnselectAll.
    /// </summary>
    public class Marker
    {
        private readonly Canvas canvas;

        /// <summary>
        /// Handles created by the last selection, searched by HitAnchor in insertion order.
        /// </summary>
        private readonly List<MarkerAnchor> anchors = new List<MarkerAnchor>();

        /// <summary>
        /// Body overlays, one per framed shape; HitBody and FrameFromShape search this list.
        /// </summary>
        private readonly List<MarkerFrame> frames = new List<MarkerFrame>();

        private readonly Visitor visitor;

        /// <summary>
        /// Radius, in canvas units, of the circle HitBody tests around the pointer, so thin frames
        /// such as an open line's polyline can still be picked.
        /// </summary>
        private readonly int HitTestLimit = 5;

        /// <summary>
        /// Side length of each handle; MarkAnchors also disables a middle handle when its edge is
        /// not longer than twice this value.
        /// </summary>
        private readonly int anchorSize = 8;

        /// <summary>
        /// Every UIElement this class added to the canvas, frames and anchors alike; UnselectAll
        /// removes exactly these from canvas.Children.
        /// </summary>
        private readonly List<UIElement> addedElements = new List<UIElement>();

        /// <summary>
        /// Extra unit added to frame width and height and to the rectangles anchors are placed on,
        /// e.g. a 40x20 shape gets a 41x21 frame.
        /// </summary>
        private static readonly int Arranged = 1;

        /// <summary>
        /// Frames are painted with a transparent brush rather than none, because WPF hit testing
        /// skips the interior of a shape with a null fill but does report one filled with
        /// Transparent.
        /// </summary>
        private static Color bodyFillColor = Colors.Transparent;

        private static readonly Brush frameFill = new SolidColorBrush(bodyFillColor);

        private static Color jackFrameStrokeColor = Colors.Green;

        private static readonly Cursor CursorSizeNWSE = Cursors.SizeNWSE;

        private static readonly Cursor CursorSizeNS = Cursors.SizeNS;

        private static readonly Cursor CursorSizeNESW = Cursors.SizeNESW;

        private static readonly Cursor CursorSizeWE = Cursors.SizeWE;

        /// <summary>
        /// Cursor per [rotation sector, anchor id]; each row repeats the cycle NWSE, NS, NESW, WE
        /// shifted by the sector, so entry [s, id] is element (s + id) mod 4 of that cycle.
        /// </summary>
        private static readonly Cursor[,] table = new Cursor[8, 8];

        /// <summary>
        /// Cursor shown over frames, loaded once per instance from Resource.
        /// </summary>
        private readonly Cursor crReadyMove;

        /// <summary>
        /// Handle fills chosen in AddAnchor: this one for enabled handles, the next for the
        /// alignment reference's handles, the third for disabled handles.
        /// </summary>
        private static readonly Brush AnchorFill = Brushes.LawnGreen;

        private static readonly Brush AnchorFillFirst = Brushes.Yellow;

        private static readonly Brush AnchorDisabledFill = Brushes.Red;

        private static readonly Color MarkerAnchorStrokeColor = Colors.Black;

        private static readonly Color MarkerAnchorRhombFillColor = Colors.Yellow;

        /// <summary>
        /// Anchor found by the last HitAnchor, or null after a miss; UnselectAll does not reset it.
        /// </summary>
        private MarkerAnchor currentAnchor;

        /// <summary>
        /// Alignment reference whose enabled handles are drawn yellow; set only by the multi-shape
        /// Select and reset by every UnselectAll.
        /// </summary>
        private Shape first;

        #region Properties

        public Driver Driver { get; }

        /// <summary>
        /// Id of the anchor found by the last HitAnchor, or -1 when that call found none.
        /// </summary>
        public int CurrentId
        {
            get
            {
                if (this.currentAnchor != null) return this.currentAnchor.Id;
                return -1;
            }
        }

        /// <summary>
        /// Null when no anchor is current.
        /// </summary>
        public Cursor ActiveCursor => this.currentAnchor?.Cursor;

        /// <summary>
        /// Master of the last anchor hit; HitAnchor sets it on a hit but leaves it unchanged on a
        /// miss.
        /// </summary>
        public Shape CurrentShape { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Requires a canvas; the driver is stored as given. Fills the shared static cursor table,
        /// so each new Marker writes the same values into it again.
        /// </summary>
        public Marker(Canvas canvas, Driver driver)
        {
            this.canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            this.Driver = driver;
            this.crReadyMove = Resource.crReadyMove;
            this.visitor = new Visitor(this);
            // Row 0 is the unrotated case: corners 0 and 4 get NWSE, top and bottom middles 1 and
            // 5 get NS, corners 2 and 6 get NESW, side middles 3 and 7 get WE, matching the order
            // in which GetPoint walks around a rectangle.
            table[0,0]= CursorSizeNWSE;
            table[0,1]= CursorSizeNS;
            table[0,2]= CursorSizeNESW;
            table[0,3]= CursorSizeWE;
            table[0,4]= CursorSizeNWSE;
            table[0,5]= CursorSizeNS;
            table[0,6]= CursorSizeNESW;
            table[0,7]= CursorSizeWE;
                                
            // Each further row shifts the cycle one step for each 45-degree sector, e.g. in sector
            // 1 the top-left corner 0 shows NS.
            table[1,0]= CursorSizeNS;
            table[1,1]= CursorSizeNESW;
            table[1,2]= CursorSizeWE;
            table[1,3]= CursorSizeNWSE;
            table[1,4]= CursorSizeNS;
            table[1,5]= CursorSizeNESW;
            table[1,6]= CursorSizeWE;
            table[1,7]= CursorSizeNWSE;
                
            table[2,0]= CursorSizeNESW;
            table[2,1]= CursorSizeWE;
            table[2,2]= CursorSizeNWSE;
            table[2,3]= CursorSizeNS;
            table[2,4]= CursorSizeNESW;
            table[2,5]= CursorSizeWE;
            table[2,6]= CursorSizeNWSE;
            table[2,7]= CursorSizeNS;
                
            table[3,0]= CursorSizeWE;
            table[3,1]= CursorSizeNWSE;
            table[3,2]= CursorSizeNS;
            table[3,3]= CursorSizeNESW;
            table[3,4]= CursorSizeWE;
            table[3,5]= CursorSizeNWSE;
            table[3,6]= CursorSizeNS;
            table[3,7]= CursorSizeNESW;
                                
            table[4,0]= CursorSizeNWSE;
            table[4,1]= CursorSizeNS;
            table[4,2]= CursorSizeNESW;
            table[4,3]= CursorSizeWE;
            table[4,4]= CursorSizeNWSE;
            table[4,5]= CursorSizeNS;
            table[4,6]= CursorSizeNESW;
            table[4,7]= CursorSizeWE;
                
            table[5,0]= CursorSizeNS;
            table[5,1]= CursorSizeNESW;
            table[5,2]= CursorSizeWE;
            table[5,3]= CursorSizeNWSE;
            table[5,4]= CursorSizeNS;
            table[5,5]= CursorSizeNESW;
            table[5,6]= CursorSizeWE;
            table[5,7]= CursorSizeNWSE;
                
            table[6,0]= CursorSizeNESW;
            table[6,1]= CursorSizeWE;
            table[6,2]= CursorSizeNWSE;
            table[6,3]= CursorSizeNS;
            table[6,4]= CursorSizeNESW;
            table[6,5]= CursorSizeWE;
            table[6,6]= CursorSizeNWSE;
            table[6,7]= CursorSizeNS;
                
            table[7,0]= CursorSizeWE;
            table[7,1]= CursorSizeNWSE;
            table[7,2]= CursorSizeNS;
            table[7,3]= CursorSizeNESW;
            table[7,4]= CursorSizeWE;
            table[7,5]= CursorSizeNWSE;
            table[7,6]= CursorSizeNS;
            table[7,7]= CursorSizeNESW;
        }

        /// <summary>
        /// Looks only at the topmost visual under the point, so a frame or another handle lying
        /// over an anchor hides it. On a hit the anchor becomes current even when disabled; the
        /// result is Size for resize anchors, Rotate for the pin head, and None for disabled
        /// anchors, MarkerAction.None anchors or a miss.
        /// </summary>
        public EditMode HitAnchor(double x, double y)
        {
            var pt = new Point(x, y);
            var hitResult = VisualTreeHelper.HitTest(this.canvas, pt);
            if (hitResult != null)
            {
                // The hit visual is matched against each anchor's GuiShape; a non-FrameworkElement
                // hit becomes null and matches none.
                var rectangle = hitResult.VisualHit as FrameworkElement;
                foreach (var anchor in this.anchors)
                    if (Equals(rectangle, anchor.GuiShape))
                    {
                        this.currentAnchor = anchor;
                        this.CurrentShape = this.currentAnchor.Master;
                        if (!anchor.IsEnabled) return EditMode.None;
                        if (this.currentAnchor.MType == MarkerAction.None) return EditMode.None;
                        if (this.currentAnchor.MType == MarkerAction.Size) return EditMode.Size;
                        if (this.currentAnchor.MType == MarkerAction.PinHead) return EditMode.Rotate;
                        return EditMode.None;
                    }
            }
            // A miss clears the current anchor, but CurrentShape keeps the previous master.
            this.currentAnchor = null;
            return EditMode.None;
        }

        /// <summary>
        /// Unlike HitAnchor, tests a whole circle of radius HitTestLimit around the point and
        /// accepts any visual inside it that is some frame's Gui, e.g. a point 3 units beside an
        /// open polyline frame still counts.
        /// </summary>
        public Boolean HitBody(Double x, Double y)
        {
            var pt = new Point(x, y);
            var result = false;
            // Geometry hit testing reports every visual the circle touches through the callback
            // below, not just the topmost one.
            EllipseGeometry hitArea = new EllipseGeometry(pt, this.HitTestLimit, this.HitTestLimit);

            VisualTreeHelper.HitTest
                (this.canvas, null,
                hitTestResult =>
                {
                    var el = hitTestResult.VisualHit as FrameworkElement;
                    if (null != el)
                        result = this.frames.Any(frame => Equals(el, frame.Gui));
                    // Stops at the first frame found; otherwise keeps visiting the remaining hits.
                    if (result)
                        return HitTestResultBehavior.Stop;
                    return HitTestResultBehavior.Continue;
                },
                new GeometryHitTestParameters(hitArea));
            return result;
        }

        /// <summary>
        /// Hides frames and anchors without removing them, so ShowAnchors can bring them back
        /// without a new Select.
        /// </summary>
        public void HideAnchors()
        {
            foreach (var anchor in this.anchors)
                anchor.GuiShape.Visibility = Visibility.Hidden;
            foreach (var frame in this.frames)
                frame.Gui.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Sets every anchor to Visible, including any that AddAnchor created Collapsed.
        /// </summary>
        public void ShowAnchors()
        {
            foreach (var anchor in this.anchors)
                anchor.GuiShape.Visibility = Visibility.Visible;
            foreach (var frame in this.frames)
                frame.Gui.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Replaces the current selection with the given shapes and, when the editor allows
        /// alignment, marks one of them as the reference.
        /// </summary>
        public void Select(IEnumerable<Shape> shapes, Shape first = null)
        {
            if (shapes == null) throw new ArgumentNullException(nameof(shapes));

            // UnselectAll resets first to null, so the reference must be chosen after this call.
            UnselectAll();

            // The reference is the first shape in enumeration order that is neither a connector
            // nor a jack; with no such shape it stays null.
            if (this.Driver.editor.CanSelectedAligments())
                this.first = shapes
                    .Where(s => !(s is ConnShape) && !(s is JackShape))
                    .FirstOrDefault();
            else
                this.first = null; 

            // Each shape is dispatched through shape.Apply in Select mode, which adds its frame
            // and anchors.
            foreach (var shape in shapes)
                this.SelectShape(shape);
        }

        /// <summary>
        /// A single selection never has an alignment reference, so all its enabled handles are
        /// green.
        /// </summary>
        public void Select(Shape shape)
        {
            if (shape == null) throw new ArgumentNullException(nameof(shape));

            this.first = null;
            UnselectAll(); 
            this.SelectShape(shape);
        }

        /// <summary>
        /// Removes everything this instance added to the canvas and forgets all frames and anchors;
        /// with nothing selected it only resets first.
        /// </summary>
        public void UnselectAll()
        {
            this.first = null;
            this.frames.Clear(); 
            this.anchors.Clear();

            foreach (var element in this.addedElements)
                this.canvas.Children.Remove(element);

            this.addedElements.Clear();
        }

        /// <summary>
        /// The offset reaches the visitor as a Point in list[1]; each Visit overload decides how to
        /// apply it, and only frames follow, since anchors stay where Select placed them.
        /// </summary>
        public void Move(Shape shape, double dx, double dy)
        {
            if (shape == null) throw new ArgumentNullException(nameof(shape));

            shape.Apply(this.visitor, ApplyMode.Move, new Point(dx, dy));
        }

        /// <summary>
        /// The new bounds reach the visitor as a Rect in list[1]; only overloads routed through
        /// VisitBase react to Size.
        /// </summary>
        public void Size(Shape shape, Rect rect)
        {
            if (shape == null) throw new ArgumentNullException(nameof(shape));

            shape.Apply(this.visitor, ApplyMode.Size, rect);
        }

        /// <summary>
        /// A frame is tracked in three places: frames for hit testing and lookup, addedElements for
        /// removal, and the canvas for display.
        /// </summary>
        private void AddFrame(MarkerFrame frame)
        {
            this.frames.Add(frame);
            this.addedElements.Add(frame.Gui);
            this.canvas.Children.Add(frame.Gui);
        }

        private void SelectShape(Shape shape)
        {
            if (shape == null) throw new ArgumentNullException(nameof(shape));

            shape.Apply(this.visitor, ApplyMode.Select);
        }

        /// <summary>
        /// Rebuilds the connector's handles from the caller's point list instead of conn.points;
        /// everything selected before is dropped.
        /// </summary>
        public void ReselectConnector(ConnShape conn, List<_Point> pts)
        {
            if (conn == null) throw new ArgumentNullException(nameof(conn));

            UnselectAll();

            this.visitor.Visit(conn, ApplyMode.Select, pts);
        }

        /// <summary>
        /// Adds handles 0 to 7 clockwise from the top-left corner of rect, even ids at corners and
        /// odd ids at edge middles, each with a cursor turned to the shape's angle. Middle handles
        /// are disabled on short edges: with anchorSize 8 a rect 16 wide gets handles 1 and 5
        /// disabled, one 17 wide keeps them.
        /// </summary>
        private void MarkAnchors(Shape master, Rect rect)
        {
            var point = Visitor.GetPoint(0, rect, master);
            AddAnchor(new MarkerAnchor(master, 0, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle, 0),
                MarkerStyle.Rect, MarkerAction.Size));

            point = Visitor.GetPoint(1, rect, master);
            AddAnchor(new MarkerAnchor(master, 1, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle, 1), MarkerStyle.Circle, 
                MarkerAction.Size, isEnabled: rect.Width > this.anchorSize * 2));

            point = Visitor.GetPoint(2, rect, master);
            AddAnchor(new MarkerAnchor(master, 2, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle,2),
                MarkerStyle.Rect, MarkerAction.Size));

            point = Visitor.GetPoint(3, rect, master);
            AddAnchor(new MarkerAnchor(master, 3, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle,3),
                MarkerStyle.Circle, MarkerAction.Size, isEnabled: rect.Height > this.anchorSize * 2));

            point = Visitor.GetPoint(4, rect, master);
            AddAnchor(new MarkerAnchor(master, 4, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle,4),
                MarkerStyle.Rect, MarkerAction.Size));

            point = Visitor.GetPoint(5, rect, master);
            AddAnchor(new MarkerAnchor(master, 5, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle,5),
                MarkerStyle.Circle, MarkerAction.Size, isEnabled: rect.Width > this.anchorSize * 2));

            point = Visitor.GetPoint(6, rect, master);
            AddAnchor(new MarkerAnchor(master, 6, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle,6),
                MarkerStyle.Rect, MarkerAction.Size));

            point = Visitor.GetPoint(7, rect, master);
            AddAnchor(new MarkerAnchor(master, 7, point.x, point.y, this.anchorSize,
                DefineCursor(master.Angle,7),
                MarkerStyle.Circle, MarkerAction.Size, isEnabled: rect.Height > this.anchorSize * 2));

            // The rotation handle, id 9 at the pin head, is added only when the policy allows
            // rotating this shape.
            if (Policy.Shape.RoateShapes(master))
            {
                point = Visitor.GetPoint(9, rect, master);
                AddAnchor(new MarkerAnchor(master, 9, point.x, point.y, this.anchorSize,
                    DefineCursor(master.Angle,9), 
                    MarkerStyle.Circle, MarkerAction.PinHead));

            }
        }
        /// <summary>
        /// Maps an angle in degrees to one of eight 45-degree sectors centred on 0, 45, 90 and so
        /// on, e.g. 100 gives 2 and 350 gives 0. Values that match no range, such as exactly 22.5,
        /// fall through to 7.
        /// </summary>
        private static int GetSector(double angle)
        {
            if (angle >= 0.0 && angle < 22.5 || angle > 337.5 && angle <= 360.0) return 0;
            if (angle > 22.5 && angle < 67.5) return 1;
            if (angle > 67.5 && angle < 112.5) return 2;
            if (angle > 112.5 && angle < 157.5) return 3;
            if (angle > 157.5 && angle < 202.5) return 4;
            if (angle > 202.5 && angle < 247.5) return 5;
            if (angle > 247.5 && angle < 292.5) return 6;
            return 7;
        }

        /// <summary>
        /// Id 9 always gets the rotate cursor; other ids index a table column, so they must be 0 to
        /// 7. Angles above 360 are reduced first, e.g. 400 becomes 40, sector 1.
        /// </summary>
        private static Cursor DefineCursor(double angle, int id)
        {
            if (id == 9) return Resource.crRotate;
            if (angle > 360) angle = angle % 360;
            return Marker.table[GetSector(angle),id];
        }

        /// <summary>
        /// Builds the WPF element for an anchor and centres it on (X, Y) by offsetting half the
        /// size, e.g. size 8 at (50, 30) puts the element's top-left at (46, 26).
        /// </summary>
        private void AddAnchor(MarkerAnchor anchor)
        {
            this.anchors.Add(anchor);
            var r = anchor.Size / 2;
            switch (anchor.MStyle)
            {
                case MarkerStyle.Rect:
                     {
                        // Fill is red when disabled, otherwise yellow for the alignment
                        // reference's handles and green for the rest.
                        var rect = new Rectangle
                        {
                            Fill = anchor.IsEnabled ? anchor.Master == this.first ? Marker.AnchorFillFirst : Marker.AnchorFill : Marker.AnchorDisabledFill,
                            Stroke = new SolidColorBrush(MarkerAnchorStrokeColor),
                            Width = anchor.Size,
                            Height = anchor.Size,
                            Cursor = anchor.Cursor,
                            DataContext = anchor,
                            Visibility = anchor.IsVisible ? Visibility.Visible : Visibility.Collapsed
                        };
                        Canvas.SetLeft(rect, anchor.X - r);
                        Canvas.SetTop(rect, anchor.Y - r);
                        // Turns the handle about its own centre (r, r) to line up with a rotated
                        // shape; its position was already rotated by the caller.
                        if (anchor.Master.Angle != 0)
                            rect.RenderTransform = new RotateTransform(anchor.Master.Angle, r, r);
                        anchor.GuiShape = rect;
                        this.addedElements.Add(rect);
                        this.canvas.Children.Add(rect);
                        break;
                    }
                case MarkerStyle.Circle:
                      {
                        // Circles are one unit larger than rectangles but are placed with the same
                        // offset r.
                        var circle = new Ellipse
                        {
                            Fill = anchor.IsEnabled ? anchor.Master == this.first ? Marker.AnchorFillFirst : Marker.AnchorFill : Marker.AnchorDisabledFill,
                            Stroke = new SolidColorBrush(MarkerAnchorStrokeColor),
                            Width = anchor.Size + 1,
                            Height = anchor.Size + 1,
                            Cursor = anchor.Cursor,
                            DataContext = anchor,
                            Visibility = anchor.IsVisible ? Visibility.Visible : Visibility.Collapsed
                        };
                        Canvas.SetLeft(circle, anchor.X - r);
                        Canvas.SetTop(circle, anchor.Y - r);
                        if (anchor.Master.Angle != 0)
                            circle.RenderTransform = new RotateTransform(anchor.Master.Angle, r, r);
                        anchor.GuiShape = circle;
                        this.addedElements.Add(circle);
                        this.canvas.Children.Add(circle);
                        break;
                    }
                case MarkerStyle.Rhomb:
                    {
                        // Rhombs are always yellow and never rotated; the four points form a
                        // diamond touching the middle of each side of a Size square.
                        var rhomb = new Polygon
                        {
                            Fill = new SolidColorBrush(Marker.MarkerAnchorRhombFillColor),
                            Stroke = new SolidColorBrush(MarkerAnchorStrokeColor),
                            Points = { new Point(r, 0), new Point(anchor.Size, r), new Point(r, anchor.Size), new Point(0, r) },
                            Cursor = anchor.Cursor,
                            DataContext = anchor,
                            Visibility = anchor.IsVisible ? Visibility.Visible : Visibility.Collapsed

                        };
                        Canvas.SetLeft(rhomb, anchor.X - r);
                        Canvas.SetTop(rhomb, anchor.Y - r);
                        anchor.GuiShape = rhomb;
                        this.addedElements.Add(rhomb);
                        this.canvas.Children.Add(rhomb);
                        break;
                    }

            }
        }

        /// <summary>
        /// Returns the overlay element of the first frame whose master is shape, or null when that
        /// shape has no frame, which every Move and Size branch treats as nothing to do.
        /// </summary>
        private FrameworkElement FrameFromShape(Shape shape)
        {
            return this.frames
                .Where(frame => frame.Master == shape)
                .Select(frame => frame.Gui).FirstOrDefault();
        }

        /// <summary>
        /// Double-dispatch target for shape.Apply: each overload reads the ApplyMode from list[0]
        /// and, for Move or Size, a Point or Rect from list[1], then adds or updates overlay
        /// elements on the owning Marker.
        /// </summary>
        private class Visitor : IShapeVisitor
        {
            private readonly Marker marker;

            public Visitor(Marker marker) { this.marker = marker; }

            public void Visit(ConnShape shape, params object[] list)
            {
                // Select draws one handle at the middle of each horizontal or vertical segment;
                // the handle id is the segment index i-1.
                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Select)
                {
                    List<_Point> pts;

                    // ReselectConnector passes its own points as list[1]; other callers fall back
                    // to the connector's stored points.
                    if (list.Count() > 1)
                        pts = (List<_Point>)list[1];
                    else
                        pts = shape.points;

                    // Example: points (0,0), (0,10), (20,10) give a handle at (0,5) for segment 0
                    // with SizeWE and one at (10,10) for segment 1 with SizeNS.
                    for (var i = 1; i < pts.Count; i++)
                    {
                        var vertical = false;     // true selects the vertical resize cursor
                        _Point pos = null;
                        var ptFrom = pts[i - 1];
                        var ptTo = pts[i];
                        // Zero-length segments get no handle.
                        if (ptFrom.Eq(ptTo))
                            continue;
                        // Both branches give the same midpoint; a vertical segment keeps vertical
                        // false and so gets the sideways-drag cursor.
                        if (ptFrom.x == ptTo.x)
                        {
                            if (ptFrom.y > ptTo.y)
                                pos = new _Point(ptFrom.x, (ptTo.y + ptFrom.y) / 2);
                            else
                                pos = new _Point(ptFrom.x, (ptFrom.y + ptTo.y) / 2);
                        }
                        else if (ptFrom.y == ptTo.y)
                        {
                            pos = new _Point((ptFrom.x + ptTo.x) / 2, ptFrom.y);
                            vertical = true;
                        }
                        var pivot = new _Point
                        (
                            shape.X + shape.PinX,
                            shape.Y + shape.PinY
                        );
                        // A diagonal segment leaves pos null and gets no handle.
                        if (pos == null)
                            continue;
                        _Point tmp = pos;
                        // Midpoints are computed on unrotated points and then rotated about the
                        // connector's pin.
                        if (shape.Angle != 0)
                            tmp = Shape.RotatePoint(tmp, pivot, shape.Angle);
                        this.marker.AddAnchor(new MarkerAnchor(shape, i - 1, tmp.x, tmp.y,
                            this.marker.anchorSize, vertical ? Cursors.SizeNS : Cursors.SizeWE, MarkerStyle.Rect, MarkerAction.Size));
                    }
                    return;
                }
                if (mode == ApplyMode.Move)
                {
                    // The offset becomes the frame's canvas position directly; with no frame for
                    // this connector nothing moves.
                    var p = (Point)list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el == null) return;
                    Canvas.SetLeft(el, p.X);
                    Canvas.SetTop(el, p.Y);
                }
            }

            public void Visit(GroupShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            public void Visit(RectShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            public void Visit(ElliShape shape, params object[] list)
            {
                VisitBase(shape, list);
            }

            /// <summary>
            /// Jacks get a green-outlined frame and no anchors, so they can be picked and moved but
            /// HitAnchor never reports them.
            /// </summary>
            public void Visit(JackShape shape, params object[] list)
            {
                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Select)
                {
                    var rect = new Rectangle
                    {
                        DataContext = shape,
                        Cursor = this.marker.crReadyMove
                    };
                    rect.Stroke = new SolidColorBrush(Marker.jackFrameStrokeColor);
                    rect.StrokeThickness = 1.5;
                    rect.Fill = Marker.frameFill;
                    // The frame is twice the jack's width, reaching left of X for an output jack
                    // and right of it otherwise, and centred vertically on Y; e.g. an output jack
                    // at X 100, width 10, height 6 spans 90 to 110 with its top at Y minus 3.
                    Canvas.SetLeft(rect, shape.side == JackSide.Output ? shape.X - shape.Width : shape.X);
                    Canvas.SetTop(rect, shape.Y - shape.Height / 2);
                    rect.Width = shape.Width * 2;
                    rect.Height = shape.Height;
                    var frame = new MarkerFrame(shape) { Gui = rect };
                    this.marker.AddFrame(frame);
                    return;
                }

                if (mode == ApplyMode.Move)
                {
                    var p = (Point)list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el == null) return;
                    // Same layout as Select, with the drag offset added to the jack's stored
                    // position.
                    Canvas.SetLeft(el, shape.side == JackSide.Output ? shape.X - shape.Width + p.X : shape.X + p.X);
                    Canvas.SetTop(el, shape.Y + p.Y - shape.Height / 2);

                }
            }

            /// <summary>
            /// Text gets a frame from MarkerBound, four corner handles with the No cursor, and a
            /// rotation handle when policy allows; Move and Size do nothing here.
            /// </summary>
            public void Visit(TextShape shape, params object[] list)
            {
                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Select)
                {
                    var rect = shape.MarkerBound;
                    // Widens the local rectangle by Arranged; the handles below are placed on this
                    // widened rectangle.
                    rect.Width += Arranged;
                    rect.Height += Arranged;
                    var el = new Rectangle
                    {
                        DataContext = shape,
                        Cursor = this.marker.crReadyMove
                    };
                    el.Fill = new SolidColorBrush(Marker.bodyFillColor);
                    Canvas.SetLeft(el, rect.X);
                    Canvas.SetTop(el, rect.Y);
                    el.Width = rect.Width;
                    el.Height = rect.Height;
                    var frame = new MarkerFrame(shape) { Gui = el };
                    this.marker.AddFrame(frame);

                    var point = GetPoint(0, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 0, point.x, point.y, this.marker.anchorSize,
                        Cursors.No, MarkerStyle.Rect, MarkerAction.Size, true, false));

                    point = GetPoint(2, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 2, point.x, point.y, this.marker.anchorSize,
                        Cursors.No, MarkerStyle.Rect, MarkerAction.Size, true, false));

                    point = GetPoint(4, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 4, point.x, point.y, this.marker.anchorSize,
                        Cursors.No, MarkerStyle.Rect, MarkerAction.Size, true, false));

                    point = GetPoint(6, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 6, point.x, point.y, this.marker.anchorSize,
                        Cursors.No,MarkerStyle.Rect, MarkerAction.Size, true, false));
                    if (Policy.Shape.RoateShapes(shape))
                    { 
                        point = GetPoint(9, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 9, point.x, point.y, this.marker.anchorSize,
                           DefineCursor(shape.Angle, 9), MarkerStyle.Circle, MarkerAction.PinHead));
                    }
                }
            }

            public void Visit(HubShape shape, params object[] list)
            {
                //Do not mark
            }

            public void Visit(LineShape shape, params object[] list)
            {
                var mode = (ApplyMode) list[0];
                if (mode == ApplyMode.Select)
                {
                    // Closed lines get a Polygon so the enclosed area can be hit; open lines get
                    // only a Polyline stroke, which HitBody reaches through its radius.
                    if (shape.closed)
                    {
                        var frame = new Polygon { DataContext = shape, Cursor = this.marker.crReadyMove };
                        frame.Stroke = new SolidColorBrush(Marker.bodyFillColor);
                        frame.Fill = new SolidColorBrush(Marker.bodyFillColor);
                        // Frame points are absolute canvas coordinates shifted by half a unit;
                        // they are not rotated by the shape's angle.
                        shape.points.ForEach(p => { frame.Points.Add(new Point(p.x + 0.5, p.y + 0.5)); });
                        var markerFrame = new MarkerFrame(shape) {Gui = frame};
                        this.marker.AddFrame(markerFrame);
                    }
                    else
                    {
                        var frame = new Polyline { DataContext = shape, Cursor = this.marker.crReadyMove };
                        frame.Stroke = new SolidColorBrush(Marker.bodyFillColor);
                        shape.points.ForEach(p => { frame.Points.Add(new Point(p.x + 0.5, p.y + 0.5)); });
                        var markerFrame = new MarkerFrame(shape) { Gui = frame };
                        this.marker.AddFrame(markerFrame);
                    }

                    // With the line tool active, every vertex gets a handle whose id is its index,
                    // rotated about the pin like the shape, and no other handles follow.
                    if (this.marker.Driver.DrawTool == DrawTool.Line)
                    {
                        var pivot = new _Point(shape.X + shape.PinX, shape.Y + shape.PinY);
                        for (var i = 0; i < shape.points.Count; i++)
                        {
                            var pt = shape.points[i];
                            if (shape.Angle != 0)
                                pt = Shape.RotatePoint(pt, pivot, shape.Angle);
                            this.marker.AddAnchor(new MarkerAnchor(shape, i, pt.x, pt.y,
                                this.marker.anchorSize, Cursors.Arrow, MarkerStyle.Rect, MarkerAction.Size));
                        }

                        return;
                    }

                    // Otherwise handles depend on orientation: a horizontal line gets its left and
                    // right middle handles plus rotation, a vertical line top and bottom handles
                    // with ids 1 and 5 plus rotation, and any other line the full MarkAnchors set.
                    // These rotation handles are added without the policy check MarkAnchors
                    // applies.
                    var rect = new Rect(shape.X, shape.Y, shape.Width + Marker.Arranged, shape.Height + Marker.Arranged);
                    if (shape.IsHorisontal())
                    {
                        var point = GetPoint(3, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 3, point.x, point.y,
                            this.marker.anchorSize, 
                            DefineCursor(shape.Angle, 3),
                            MarkerStyle.Circle, MarkerAction.Size));

                        point = GetPoint(7, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 7, point.x, point.y, this.marker.anchorSize,
                            DefineCursor(shape.Angle, 7),
                            MarkerStyle.Circle, MarkerAction.Size));

                        point = GetPoint(9, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 9, point.x, point.y, this.marker.anchorSize,
                            DefineCursor(shape.Angle, 9),
                            MarkerStyle.Circle, MarkerAction.PinHead));
                    }
                    else if (shape.IsVertical())
                    {
                        var point = GetPoint(2, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 1, point.x, point.y, this.marker.anchorSize,
                             DefineCursor(shape.Angle, 1), MarkerStyle.Circle,
                             MarkerAction.Size));

                        point = GetPoint(5, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 5, point.x, point.y, this.marker.anchorSize,
                            DefineCursor(shape.Angle, 5), MarkerStyle.Circle,
                            MarkerAction.Size));

                        point = GetPoint(9, rect, shape);
                        this.marker.AddAnchor(new MarkerAnchor(shape, 9, point.x, point.y, this.marker.anchorSize,
                            DefineCursor(shape.Angle, 9), MarkerStyle.Circle,
                            MarkerAction.PinHead));
                    }
                    else this.marker.MarkAnchors(shape, rect);
                    return;
                }


                if (mode == ApplyMode.Move)
                {
                    var p = (Point)list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el == null) return;
                    // The frame points are absolute, so the frame is offset by the delta alone.
                    Canvas.SetLeft(el, p.X);
                    Canvas.SetTop(el, p.Y);

                }
            }

            public void Visit(GridShape gr, params object[] list)
            {
                VisitBase(gr, list);
            }

            public void Visit(ArcShape gr, params object[] list)
            {
                VisitBase(gr, list);
            }

            public void Visit(ButtonWidget btn, params object[] list)
            {
                VisitBase(btn, list);
            }

            public void Visit(ImageShape imgShape, params object[] list)
            {
                //Do not mark
            }

            /// <summary>
            /// Jump shapes get a frame from Bound plus Arranged and four corner handles with
            /// MarkerAction.None, so HitAnchor returns EditMode.None for them and the handles only
            /// show a cursor.
            /// </summary>
            public void Visit(JumpDstShape shape, params object[] list)    
            {
                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Select)
                {
                    var rect = shape.Bound;
                    rect.Width += Marker.Arranged;
                    rect.Height += Marker.Arranged;
                    var el = new Rectangle
                    {
                        DataContext = shape,
                        Cursor = this.marker.crReadyMove
                    };
                    el.Fill = new SolidColorBrush(Marker.bodyFillColor);
                    Canvas.SetLeft(el, rect.X);
                    Canvas.SetTop(el, rect.Y);
                    el.Width = rect.Width;
                    el.Height = rect.Height;
                    var frame = new MarkerFrame(shape) { Gui = el };
                    this.marker.AddFrame(frame);

                    // Corner cursors are fixed per corner and do not follow the shape's angle.
                    var point = GetPoint(0, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 0, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNWSE,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    point = GetPoint(2, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 2, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNESW,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    point = GetPoint(4, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 4, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNWSE,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    point = GetPoint(6, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 6, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNESW,
                        MarkerStyle.Rect, MarkerAction.None, true, false));
                    return;
                }

                if (mode == ApplyMode.Move)
                {
                    var p = (Point)list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el == null) return;
                    // Places the frame at the shape's stored X, Y plus the offset.
                    Canvas.SetLeft(el, shape.X + p.X);
                    Canvas.SetTop(el, shape.Y + p.Y);

                }
            }

            /// <summary>
            /// Builds the same frame and four inert corner handles as the jump destination, and
            /// moves the frame the same way.
            /// </summary>
            public void Visit(JumpSrcShape shape, params object[] list)
            {
                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Select)
                {
                    var rect = shape.Bound;
                    rect.Width += Marker.Arranged;
                    rect.Height += Marker.Arranged;
                    var el = new Rectangle
                    {
                        DataContext = shape,
                        Cursor = this.marker.crReadyMove
                    };
                    el.Fill = new SolidColorBrush(Marker.bodyFillColor);
                    Canvas.SetLeft(el, rect.X);
                    Canvas.SetTop(el, rect.Y);
                    el.Width = rect.Width;
                    el.Height = rect.Height;
                    var frame = new MarkerFrame(shape) { Gui = el };
                    this.marker.AddFrame(frame);

                    var point = GetPoint(0, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 0, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNWSE,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    point = GetPoint(2, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 2, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNESW,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    point = GetPoint(4, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 4, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNWSE,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    point = GetPoint(6, rect, shape);
                    this.marker.AddAnchor(new MarkerAnchor(shape, 6, point.x, point.y, this.marker.anchorSize,
                        Marker.CursorSizeNESW,
                        MarkerStyle.Rect, MarkerAction.None, true, false));

                    return;
                }

                if (mode == ApplyMode.Move)
                {
                    var p = (Point)list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el == null) return;
                    Canvas.SetLeft(el, shape.X + p.X);
                    Canvas.SetTop(el, shape.Y + p.Y);

                }
            }

            public void Visit(InvShape shape, params object[] list)
            {
                //No anchors
            }

            /// <summary>
            /// Shared handling for rectangle-bounded shapes: Select frames X, Y, Width, Height plus
            /// Arranged and adds the MarkAnchors handles; Move shifts the frame from the shape's
            /// stored position; Size refits the frame to new bounds.
            /// </summary>
            private void VisitBase(Shape shape, params object[] list)
            {
                var mode = (ApplyMode) list[0];
                if (mode == ApplyMode.Select)
                {
                    var rect = new Rect(shape.X, shape.Y, shape.Width + Marker.Arranged, shape.Height + Marker.Arranged);
                    var el = new Rectangle { DataContext = shape, Cursor = this.marker.crReadyMove };
                    el.Fill = new SolidColorBrush(Marker.bodyFillColor);
                    Canvas.SetLeft(el, rect.X);
                    Canvas.SetTop(el, rect.Y);
                    el.Width = rect.Width;
                    el.Height = rect.Height;
                    var frame = new MarkerFrame(shape) {Gui = el};
                    this.marker.AddFrame(frame);
                    this.marker.MarkAnchors(shape, rect);
                    return;
                }

                if (mode == ApplyMode.Move)
                {
                    var p = (Point) list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el == null) return;
                    // E.g. a shape at (40, 40) dragged by (5, -3) has its frame placed at (45,
                    // 37).
                    Canvas.SetLeft(el, shape.X + p.X);
                    Canvas.SetTop(el, shape.Y + p.Y);
                    return;
                }

                if (mode == ApplyMode.Size)
                {
                    // Only the frame is refitted and anchors keep their Select positions, e.g.
                    // bounds (10, 20, 30, 40) give a 31x41 frame at (10, 20).
                    var r = (Rect) list[1];
                    var el = this.marker.FrameFromShape(shape);
                    if (el != null)
                    {
                        el.Width = r.Width + Marker.Arranged;
                        el.Height = r.Height + Marker.Arranged;
                        Canvas.SetLeft(el, r.X);
                        Canvas.SetTop(el, r.Y);
                    }
                }
            }

            #region Helpers
            /// <summary>
            /// Returns handle position index on rect: 0 to 7 clockwise from the top-left corner, 8
            /// the pin and 9 the pin head, both relative to the shape's X, Y; any other index
            /// throws. For a rotated shape the point is turned about the pin, e.g. rect (0, 0, 100,
            /// 50) with index 3 gives (100, 25) before rotation.
            /// </summary>
            public static _Point GetPoint(int index, Rect rect, Shape shape)
            {
                _Point pivot = null;
                _Point pt = null;
                // The pivot is the shape's pin, not the centre of rect, so widened rectangles
                // still rotate about the same point as the shape.
                if (shape.Angle != 0)
                    pivot = new _Point(shape.X + shape.PinX, shape.Y + shape.PinY);

                switch (index)
                {
                    case 0: pt = new _Point(rect.X, rect.Y); break;
                    case 1: pt = new _Point(rect.X + rect.Width / 2, rect.Y); break;
                    case 2: pt = new _Point(rect.X + rect.Width, rect.Y); break;
                    case 3: pt = new _Point(rect.X + rect.Width, rect.Y + rect.Height / 2); break;
                    case 4: pt = new _Point(rect.X + rect.Width, rect.Y + rect.Height); break;
                    case 5: pt = new _Point(rect.X + rect.Width / 2, rect.Y + rect.Height); break;
                    case 6: pt = new _Point(rect.X, rect.Y + rect.Height); break;
                    case 7: pt = new _Point(rect.X, rect.Y + rect.Height / 2); break;
                    case 8: pt = new _Point(shape.X + shape.PinX, shape.Y + shape.PinY); break;
                    case 9: pt = new _Point(shape.X + shape.PinHeadX, shape.Y + shape.PinHeadY); break;
                    default: throw new ArgumentException("index");
                }
                if (pt != null && shape.Angle != 0)
                    pt = Shape.RotatePoint(pt, pivot, shape.Angle);
                return pt;
            }
            #endregion
        }

        /// <summary>
        /// Command passed as list[0] to every Visit overload; no overload acts on None.
        /// </summary>
        private enum ApplyMode { None, Select, Move, Size }
    }
    #endregion
}

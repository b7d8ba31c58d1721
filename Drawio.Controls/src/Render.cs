using Drawio.Shapes;
using Drawio.Widgets;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Drawio
{
    /// <summary>
    /// Draws the shapes of one page on a canvas: one element per shape, kept in Shape.Visual with
    /// the shape as its DataContext, in the order of Page.Shapes. Update takes the element back to
    /// the shape's stored state; Move, Size, Rotate, LineUpdate and the hub and inversion calls
    /// only show a preview during a drag and leave the shape itself unchanged.
    /// </summary>
    public class Render : IElementFactory
    {
        /// <summary>
        /// Lines are drawn half a unit off the grid so a one-unit pen covers whole pixels, as the
        /// marker frames and the background grid do.
        /// </summary>
        private const double Half = 0.5;

        private readonly Canvas _canvas;
        private readonly Visitor visitor;
        private Page page;

        /// <summary>
        /// Fills saved by StoreTryChangeFillColor, put back by RestoreTryChangeFillColor.
        /// </summary>
        private readonly Dictionary<System.Windows.Shapes.Shape, Brush> storedFills = new Dictionary<System.Windows.Shapes.Shape, Brush>();

        /// <summary>
        /// Radius, in canvas units, of the circle used by GetShapeFromPoint.
        /// </summary>
        private readonly int HitTestLimit = 5;

        public Render(Canvas canvas)
        {
            _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            visitor = new Visitor(this);
        }

        /// <summary>
        /// Setting a page draws all its shapes again from scratch.
        /// </summary>
        public Page Page
        {
            get => page;
            set
            {
                page = value;
                _FullRedraw();
            }
        }

        #region shapes on the canvas

        public void _FullRedraw()
        {
            _canvas.Children.Clear();
            storedFills.Clear();
            page?.Shapes.ForEach(s => Add(s));
        }

        /// <summary>
        /// The canvas mirrors the page: after a dialog has changed the page, it is drawn again.
        /// </summary>
        public void RestoreMirror()
        {
            _FullRedraw();
        }

        public void Add(Shape shape)
        {
            _canvas.Children.Add(MakeElement(shape));
        }

        /// <summary>
        /// The index is the shape's place in Page.Shapes, which is also its place on the canvas.
        /// </summary>
        public void Insert(Shape shape, int index)
        {
            var element = MakeElement(shape);
            _canvas.Children.Insert(Math.Max(0, Math.Min(index, _canvas.Children.Count)), element);
        }

        public void Remove(Shape shape)
        {
            if (shape?.Visual is UIElement element)
                _canvas.Children.Remove(element);
        }

        /// <summary>
        /// A new element replaces any the shape had, so adding a shape twice leaves one element.
        /// </summary>
        private FrameworkElement MakeElement(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            Remove(shape);
            var element = (FrameworkElement)shape.CreateUIElement(this);
            element.DataContext = shape;
            shape.Visual = element;
            Update(shape);
            return element;
        }

        /// <summary>
        /// The shape's block has moved in Page.Shapes, so the canvas takes the page order again.
        /// </summary>
        public void OrderShape(Shape shape)
        {
            if (page == null)
                return;

            foreach (var s in page.Shapes)
            {
                if (s.Visual is UIElement element && _canvas.Children.Contains(element))
                {
                    _canvas.Children.Remove(element);
                    _canvas.Children.Add(element);
                }
            }
        }

        public void Update(Shape shape)
        {
            if (shape?.Visual == null)
                return;

            shape.Apply(visitor);
        }

        public void HideShape(Shape shape)
        {
            if (ElementFromShape(shape) is FrameworkElement element)
                element.Visibility = Visibility.Hidden;
        }

        public void ShowShape(Shape shape)
        {
            if (ElementFromShape(shape) is FrameworkElement element)
                element.Visibility = Visibility.Visible;
        }

        public FrameworkElement ElementFromShape(Shape shape)
        {
            return shape?.Visual as FrameworkElement;
        }

        #endregion

        #region previews during a drag

        /// <summary>
        /// dx and dy count from the start of the drag, so each call places the element anew.
        /// </summary>
        public void Move(Shape shape, double dx, double dy)
        {
            if (!(ElementFromShape(shape) is FrameworkElement element))
                return;

            var (x, y) = Origin(shape, element);
            Canvas.SetLeft(element, x + dx);
            Canvas.SetTop(element, y + dy);
        }

        public void Size(Shape shape, Rect rect)
        {
            if (!(ElementFromShape(shape) is FrameworkElement element))
                return;

            switch (element)
            {
                case Line line:
                    line.X1 = rect.X + Half;
                    line.Y1 = rect.Y + Half;
                    line.X2 = rect.X + rect.Width + Half;
                    line.Y2 = rect.Y + Half;
                    Canvas.SetLeft(line, 0);
                    Canvas.SetTop(line, 0);
                    break;

                case Polyline _:
                case Polygon _:
                    // Point shapes keep their outline and only follow the new corner.
                    Canvas.SetLeft(element, rect.X - shape.X);
                    Canvas.SetTop(element, rect.Y - shape.Y);
                    break;

                default:
                    Canvas.SetLeft(element, rect.X);
                    Canvas.SetTop(element, rect.Y);
                    // Text keeps the size of its text.
                    if (!(element is TextBlock))
                    {
                        element.Width = rect.Width;
                        element.Height = rect.Height;
                    }
                    if (shape.Angle != 0)
                        element.RenderTransform = new RotateTransform(shape.Angle, rect.Width / 2, rect.Height / 2);
                    break;
            }
        }

        /// <summary>
        /// The last bound in the list is the shape's own new bound.
        /// </summary>
        public void SizeFromGroup(Shape shape, List<Rect> bounds)
        {
            Size(shape, bounds[bounds.Count - 1]);
        }

        /// <summary>
        /// angle is added to the shape's stored angle.
        /// </summary>
        public void Rotate(Shape shape, int angle)
        {
            if (!(ElementFromShape(shape) is FrameworkElement element))
                return;

            SetRotation(shape, element, shape.Angle + angle);
        }

        public void LineUpdate(LineShape shape, List<_Point> pts, List<Rect> bounds = null)
        {
            if (ElementFromShape(shape) is Polygon polygon)
                polygon.Points = ToPoints(pts);
            else if (ElementFromShape(shape) is Polyline polyline)
                polyline.Points = ToPoints(pts);
            else
                return;

            Canvas.SetLeft(ElementFromShape(shape), 0);
            Canvas.SetTop(ElementFromShape(shape), 0);
        }

        /// <summary>
        /// captured shows the hubs at their drag positions (tempx, tempy) instead of X, Y.
        /// </summary>
        public void HubsUpdate(JackShape jack, bool captured = false)
        {
            if (jack?.Hubs == null)
                return;

            foreach (var hub in jack.Hubs)
                HubUpdate(hub, captured ? hub.tempx : hub.X, captured ? hub.tempy : hub.Y);
        }

        public void HubUpdate(HubShape hub, double x, double y)
        {
            if (!(ElementFromShape(hub) is FrameworkElement element))
                return;

            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        public void InversionOn(ConnShape conn)
        {
            if (conn.inversion != null)
                Add(conn.inversion);
        }

        /// <summary>
        /// Called before the inversion leaves the connector, so conn.inversion is still set.
        /// </summary>
        public void InversionOff(ConnShape conn)
        {
            if (conn.inversion != null)
                Remove(conn.inversion);
        }

        public void InversionUpdate(InvShape inv, double x, double y)
        {
            if (!(ElementFromShape(inv) is FrameworkElement element))
                return;

            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        #endregion

        #region fill colour preview

        /// <summary>
        /// Saves the fills of every shape, child and group member that may take a new fill.
        /// </summary>
        public void StoreTryChangeFillColor(List<Shape> selected)
        {
            storedFills.Clear();
            foreach (var element in FillElements(selected))
                if (!storedFills.ContainsKey(element))
                    storedFills.Add(element, element.Fill);
        }

        public void TryChangeFillColor(Color color, List<Shape> selected)
        {
            var brush = new SolidColorBrush(color);
            foreach (var element in FillElements(selected))
                if (storedFills.ContainsKey(element))
                    element.Fill = brush;
        }

        public void RestoreTryChangeFillColor(List<Shape> selected)
        {
            foreach (var item in storedFills)
                item.Key.Fill = item.Value;
            storedFills.Clear();
        }

        private List<System.Windows.Shapes.Shape> FillElements(List<Shape> selected)
        {
            var shapes = new List<Shape>();
            selected.ForEach(s => s.AddIfCanChangeFillColor(shapes));

            var list = new List<System.Windows.Shapes.Shape>();
            foreach (var shape in shapes)
                // Open lines and groups are drawn without a fill.
                if (ElementFromShape(shape) is System.Windows.Shapes.Shape element && element.Fill != null)
                    list.Add(element);
            return list;
        }

        #endregion

        #region measuring and hit testing

        public Rect GetTextSize(string text, Media.Font font)
        {
            var formatted = new FormattedText(text ?? string.Empty,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                MakeTypeface(font),
                font.Size,
                Brushes.Black,
                1.0);

            return new Rect(0, 0, formatted.WidthIncludingTrailingWhitespace, formatted.Height);
        }

        /// <summary>
        /// The bound as seen on the page: a turned shape gives the box around its turned corners.
        /// </summary>
        public Rect GetActialBoundPosition(Shape shape)
        {
            var b = shape.Bound;
            if (shape.Angle == 0)
                return b;

            var r = shape.GetRotator();
            return Shape.CalcBound(shape.Angle, new _Point(r.X + r.PinX, r.Y + r.PinY),
                new _Point(b.X, b.Y),
                new _Point(b.X + b.Width, b.Y),
                new _Point(b.X + b.Width, b.Y + b.Height),
                new _Point(b.X, b.Y + b.Height));
        }

        public _Point GetActialCenterPosition(Shape shape)
        {
            var b = GetActialBoundPosition(shape);
            return new _Point(b.X + b.Width / 2, b.Y + b.Height / 2);
        }

        /// <summary>
        /// Returns the topmost selectable shape within HitTestLimit of the point, of the given
        /// type when one is given, or null.
        /// </summary>
        public Shape GetShapeFromPoint(double x, double y, Type type = null)
        {
            Shape hitShape = null;

            var geometry = new EllipseGeometry(new Point(x, y), HitTestLimit, HitTestLimit);
            VisualTreeHelper.HitTest(_canvas, null, hitTestResult =>
            {
                var element = hitTestResult.VisualHit as FrameworkElement;
                if (element?.DataContext is Shape shape && shape.Selectable
                    && (type == null || type.IsInstanceOfType(shape)))
                {
                    hitShape = shape;
                    return HitTestResultBehavior.Stop;
                }

                return HitTestResultBehavior.Continue;
            }, new GeometryHitTestParameters(geometry));

            return hitShape;
        }

        #endregion

        #region IElementFactory

        public object CreateUIElement(ArcShape shape) => new Path();
        public object CreateUIElement(ConnShape shape) => new Polyline();
        public object CreateUIElement(ElliShape shape) => new Ellipse();
        public object CreateUIElement(GridShape shape) => new Rectangle();
        public object CreateUIElement(GroupShape shape) => new Rectangle();
        public object CreateUIElement(HubShape shape) => new Ellipse();
        public object CreateUIElement(ImageShape shape) => new Rectangle();
        public object CreateUIElement(InvShape shape) => new Ellipse();
        public object CreateUIElement(JackShape shape) => new Line();
        public object CreateUIElement(LineShape shape) => shape.closed ? new Polygon() : (object)new Polyline();
        public object CreateUIElement(RectShape shape) => new Rectangle();
        public object CreateUIElement(TextShape shape) => new TextBlock();
        public object CreateUIElement(JumpDstShape shape) => new Polygon();
        public object CreateUIElement(JumpSrcShape shape) => new Polygon();
        public object CreateUIElement(ButtonWidget shape) => new Rectangle();

        #endregion

        #region helpers

        /// <summary>
        /// Lines, polylines and polygons are drawn in page coordinates from canvas 0, 0; every
        /// other element stands at the shape's X, Y.
        /// </summary>
        private static (double x, double y) Origin(Shape shape, FrameworkElement element)
        {
            if (element is Line || element is Polyline || element is Polygon)
                return (0, 0);
            return (shape.X, shape.Y);
        }

        /// <summary>
        /// Turns the element about the pin of the shape that turns it: its own, or for a group
        /// member the outer group's.
        /// </summary>
        private static void SetRotation(Shape shape, FrameworkElement element, double angle)
        {
            if (angle == 0)
            {
                element.RenderTransform = Transform.Identity;
                return;
            }

            var r = shape.GetRotator();
            var (x, y) = Origin(shape, element);
            element.RenderTransform = new RotateTransform(angle, r.X + r.PinX - x, r.Y + r.PinY - y);
        }

        private static PointCollection ToPoints(IEnumerable<_Point> pts, double dx = 0, double dy = 0)
        {
            var points = new PointCollection();
            foreach (var p in pts)
                points.Add(new Point(p.x + dx + Half, p.y + dy + Half));
            return points;
        }

        private static Brush ToBrush(Media.Color color)
        {
            return new SolidColorBrush(color.ToSys());
        }

        private static void SetPen(System.Windows.Shapes.Shape element, Media.Pen pen)
        {
            if (pen == null)
                return;

            element.Stroke = ToBrush(pen.Color);
            element.StrokeThickness = pen.Thickness;
            element.StrokeStartLineCap = ToCap(pen.StartCap);
            element.StrokeEndLineCap = ToCap(pen.EndCap);
            switch (pen.LineType)
            {
                case Media.LineType.Dash5x5: element.StrokeDashArray = new DoubleCollection(Media.LineTypeCollections.Dash5x5); break;
                case Media.LineType.Dash3x3: element.StrokeDashArray = new DoubleCollection(Media.LineTypeCollections.Dash3x3); break;
                case Media.LineType.DashDot: element.StrokeDashArray = new DoubleCollection(Media.LineTypeCollections.DashDot); break;
                default: element.StrokeDashArray = null; break;
            }
        }

        private static PenLineCap ToCap(Media.LineCap cap)
        {
            switch (cap)
            {
                case Media.LineCap.Square: return PenLineCap.Square;
                case Media.LineCap.Round: return PenLineCap.Round;
                case Media.LineCap.Triangle: return PenLineCap.Triangle;
                default: return PenLineCap.Flat;
            }
        }

        private static void SetFill(System.Windows.Shapes.Shape element, Media.Fill fill)
        {
            element.Fill = fill == null ? null : ToBrush(fill.Color);
        }

        /// <summary>
        /// Bold and italic come from the style flags, as in the text tool's edit box.
        /// </summary>
        private static Typeface MakeTypeface(Media.Font font)
        {
            return new Typeface(new FontFamily(font.Face),
                font.Style.HasFlag(Media.FontStyles.Italic) ? FontStyles.Italic : FontStyles.Normal,
                font.Style.HasFlag(Media.FontStyles.Bold) ? FontWeights.Bold : FontWeights.Normal,
                FontStretches.Normal);
        }

        /// <summary>
        /// Places a box element at the shape's X, Y with its size, pen, fill and angle.
        /// </summary>
        private static void SetBox(Shape shape, System.Windows.Shapes.Shape element)
        {
            Canvas.SetLeft(element, shape.X);
            Canvas.SetTop(element, shape.Y);
            element.Width = shape.Width;
            element.Height = shape.Height;
            SetPen(element, shape.Pen);
            SetFill(element, shape.Fill);
            SetRotation(shape, element, shape.Angle);
        }

        /// <summary>
        /// Places a point element from the page origin with its pen and angle.
        /// </summary>
        private static void SetOutline(Shape shape, System.Windows.Shapes.Shape element)
        {
            Canvas.SetLeft(element, 0);
            Canvas.SetTop(element, 0);
            SetPen(element, shape.Pen);
            SetRotation(shape, element, shape.Angle);
        }

        #endregion

        /// <summary>
        /// Takes each element back to the stored state of its shape.
        /// </summary>
        private class Visitor : IShapeVisitor
        {
            private readonly Render render;

            public Visitor(Render render)
            {
                this.render = render ?? throw new ArgumentNullException(nameof(render));
            }

            public void Visit(ArcShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Path path))
                    return;

                // The arc's points count from the shape's X, Y, which Move changes alone.
                var figure = new PathFigure
                {
                    StartPoint = new Point(shape.BeginPoint.x, shape.BeginPoint.y),
                    IsClosed = shape.IsClosed,
                    IsFilled = shape.IsFilled
                };
                figure.Segments.Add(new ArcSegment(new Point(shape.EndPoint.x, shape.EndPoint.y),
                    new System.Windows.Size(shape.Width / 2, shape.Height / 2), 0, shape.IsLargeArc, SweepDirection.Clockwise, true));
                path.Data = new PathGeometry(new[] { figure });

                Canvas.SetLeft(path, shape.X);
                Canvas.SetTop(path, shape.Y);
                SetPen(path, shape.Pen);
                SetFill(path, shape.IsFilled ? shape.Fill : null);
                SetRotation(shape, path, shape.Angle);
            }

            public void Visit(ConnShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Polyline polyline))
                    return;

                // While a drag edits the route, pts holds the points to show.
                polyline.Points = ToPoints(shape.pts ?? shape.points);
                SetOutline(shape, polyline);
            }

            public void Visit(ElliShape shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Ellipse ellipse)
                    SetBox(shape, ellipse);
            }

            public void Visit(GridShape shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Rectangle rectangle)
                    SetBox(shape, rectangle);
            }

            /// <summary>
            /// A group has no look of its own: its members are drawn by themselves. The empty
            /// rectangle keeps its place and size on the canvas.
            /// </summary>
            public void Visit(GroupShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Rectangle rectangle))
                    return;

                Canvas.SetLeft(rectangle, shape.X);
                Canvas.SetTop(rectangle, shape.Y);
                rectangle.Width = shape.Width;
                rectangle.Height = shape.Height;
                SetRotation(shape, rectangle, shape.Angle);
            }

            public void Visit(HubShape shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Ellipse ellipse)
                    SetBox(shape, ellipse);
            }

            public void Visit(ImageShape shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Rectangle rectangle)
                    SetBox(shape, rectangle);
            }

            public void Visit(InvShape shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Ellipse ellipse)
                    SetBox(shape, ellipse);
            }

            /// <summary>
            /// A jack is its lead: a line along its top edge, from X to X + Width.
            /// </summary>
            public void Visit(JackShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Line line))
                    return;

                line.X1 = shape.X + Half;
                line.Y1 = shape.Y + Half;
                line.X2 = shape.X + shape.Width + Half;
                line.Y2 = shape.Y + Half;
                SetOutline(shape, line);
            }

            public void Visit(LineShape shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Polygon polygon)
                {
                    polygon.Points = ToPoints(shape.points);
                    SetOutline(shape, polygon);
                    SetFill(polygon, shape.Fill);
                }
                else if (render.ElementFromShape(shape) is Polyline polyline)
                {
                    polyline.Points = ToPoints(shape.points);
                    SetOutline(shape, polyline);
                }
            }

            public void Visit(RectShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Rectangle rectangle))
                    return;

                SetBox(shape, rectangle);
                rectangle.RadiusX = shape.RadiusX;
                rectangle.RadiusY = shape.RadiusY;
            }

            public void Visit(TextShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is TextBlock block))
                    return;

                var font = shape.font;
                block.Text = shape.text;
                block.FontFamily = new FontFamily(font.Face);
                block.FontSize = font.Size;
                block.FontStyle = font.Style.HasFlag(Media.FontStyles.Italic) ? FontStyles.Italic : FontStyles.Normal;
                block.FontWeight = font.Style.HasFlag(Media.FontStyles.Bold) ? FontWeights.Bold : FontWeights.Normal;
                block.Foreground = ToBrush(font.Foreground);
                block.Background = ToBrush(shape.Background);
                block.TextAlignment = (System.Windows.TextAlignment)Enum.Parse(typeof(System.Windows.TextAlignment), shape.TextAlignment.ToString());

                var decorations = new TextDecorationCollection();
                if (font.Style.HasFlag(Media.FontStyles.Underline) || shape.TextDecorations.HasFlag(Shapes.TextDecorations.Underline))
                    decorations.Add(System.Windows.TextDecorations.Underline);
                if (font.Style.HasFlag(Media.FontStyles.Strike) || shape.TextDecorations.HasFlag(Shapes.TextDecorations.Strikethrough))
                    decorations.Add(System.Windows.TextDecorations.Strikethrough);
                if (shape.TextDecorations.HasFlag(Shapes.TextDecorations.OverLine))
                    decorations.Add(System.Windows.TextDecorations.OverLine);
                if (shape.TextDecorations.HasFlag(Shapes.TextDecorations.Baseline))
                    decorations.Add(System.Windows.TextDecorations.Baseline);
                block.TextDecorations = decorations;

                Canvas.SetLeft(block, shape.X);
                Canvas.SetTop(block, shape.Y);
                SetRotation(shape, block, shape.Angle);
            }

            public void Visit(JumpDstShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Polygon polygon))
                    return;

                polygon.Points = ToPoints(shape.Owner.Drawing.JumpDstPonts, shape.X, shape.Y);
                SetOutline(shape, polygon);
                SetFill(polygon, shape.Fill);
            }

            public void Visit(JumpSrcShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Polygon polygon))
                    return;

                polygon.Points = ToPoints(shape.Owner.Drawing.JumpSrcPonts, shape.X, shape.Y);
                SetOutline(shape, polygon);
                SetFill(polygon, shape.Fill);
            }

            public void Visit(ButtonWidget shape, params object[] list)
            {
                if (render.ElementFromShape(shape) is Rectangle rectangle)
                    SetBox(shape, rectangle);
            }
        }
    }
}

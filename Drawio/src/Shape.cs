/*
 * Defines the abstract base for shapes on a page. It holds serialized geometry (position, size,
 * rotation angle and a pin point the rotation turns about), pen and fill resources requested from
 * the owning page's drawing, and a tree of child shapes plus group membership. Most editing
 * operations (moving, resizing, rotating, restyling, font changes, z-order insertion and removal)
 * act on the shape itself and then recurse into Childs, so a change reaches the whole subtree.
 * Resizing uses eight handle ids, 0 to 7, going clockwise from the top-left corner, and snaps to
 * the drawing's grid step when snapping is on. Owner is not serialized, so RestoreOnLoad or
 * PasteTo must attach a loaded or pasted shape to a page before any member that reads Owner is
 * used.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Drawio.Shapes;
using Drawio.Media;

namespace Drawio
{
    [DataContract]
    public abstract partial class Shape
    {
        /// <summary>
        /// The parameterless constructor leaves Owner null until RestoreOnLoad or PasteTo supplies
        /// a page.
        /// </summary>
        public Shape() { }

        public Shape(Page owner)
        {
            Owner = owner ?? throw new ArgumentNullException("owner");
        }

        /// <summary>
        /// X and Y are the unrotated top-left corner. CalcBound turns the rectangle by Angle about
        /// (X + PinX, Y + PinY).
        /// </summary>
        [DataMember(Name = "x")]
        public double X { get; set; }

        [DataMember(Name = "y")]
        public double Y { get; set; }

        /// <summary>
        /// Width and Height are changed only through Size, SizeFromGroup and SetBoundFromPoints.
        /// InitPins re-centres the pins after each resize.
        /// </summary>
        [DataMember(Name = "w")]
        public double Width { get; internal set; }

        [DataMember(Name = "h")]
        public double Height { get; internal set; }

        /// <summary>
        /// Angle is in degrees. Rotate keeps it inside (-360, 360) through NormalizeAngle, but
        /// assigning the property directly skips that normalization.
        /// </summary>
        [DataMember]
        public double Angle { get; set; }

        /// <summary>
        /// The SetPen* methods read every attribute of this pen, so it must be set before any of
        /// them runs.
        /// </summary>
        [DataMember(Name = "p")]
        public Pen Pen;

        [DataMember(Name = "f")]
        public Fill Fill;

        /// <summary>
        /// IgnoreDataMember keeps the name out of saved data, so it is empty again after a load.
        /// </summary>
        [IgnoreDataMember]
        public string Name;

        [DataMember(Name = "s")]
        public bool Selectable { get; set; } = true;

        /// <summary>
        /// The pin is an offset from X and Y, not an absolute point. If both PinX and PinY are zero
        /// after loading, RestoreOnLoad calls InitPins to recompute them.
        /// </summary>
        [DataMember]
        public double PinX { get; set; }

        [DataMember]
        public double PinY { get; set; }

        [DataMember]
        public double PinHeadX { get; set; }

        [DataMember]
        public double PinHeadY { get; set; }

        /// <summary>
        /// Double dispatch: each concrete shape forwards itself to the matching visitor overload,
        /// together with the extra arguments.
        /// </summary>
        internal abstract void Apply(IShapeVisitor visitor, params object[] list);

        internal abstract object CreateUIElement(IElementFactory factory);

        public abstract Shape Copy(PageFragment frag, IEnumerable<Shape> selected);

        /// <summary>
        /// The color is applied when it already matches the current pen, or when the pen policy
        /// allows colored pens for this shape. Otherwise the method returns before touching the
        /// children. The new pen is requested from the drawing with thickness, caps and line type
        /// copied from the old one. Each child then runs the same check against its own policy.
        /// </summary>
        internal virtual void SetPenColor(Color value)
        {
            if (!Pen.Color.Equals(value) && !Policy.Pen.ColoredShapes(this))
                return;

            Pen = Owner.Drawing.GetPen(value, Pen.Thickness, Pen.StartCap, Pen.EndCap, Pen.LineType);
            Childs?.ForEach(
                child => child.SetPenColor(value)
                );
        }

        /// <summary>
        /// Uses the same guard as SetPenColor, applied to the line type and the styled-shapes
        /// policy.
        /// </summary>
        internal virtual void SetPenStyle(LineType value)
        {
            if (Pen.LineType != value && !Policy.Pen.StyledShapes(this))
                return;

            Pen = Owner.Drawing.GetPen(Pen.Color, Pen.Thickness, Pen.StartCap, Pen.EndCap, value);
            Childs?.ForEach(
                child => child.SetPenStyle(value)
                );
        }

        /// <summary>
        /// Uses the same guard as SetPenColor, applied to the thickness and the thicknessed-shapes
        /// policy.
        /// </summary>
        internal virtual void SetPenThickness(double value)
        {
            if (Pen.Thickness != value && !Policy.Pen.ThicknessedShapes(this))
                return;

            Pen = Owner.Drawing.GetPen(Pen.Color, value, Pen.StartCap, Pen.EndCap, Pen.LineType);
            Childs?.ForEach(
                child => child.SetPenThickness(value)
                );
        }

        /// <summary>
        /// Unlike the pen setters, there is no policy check here. Every shape in the subtree gets
        /// the new fill.
        /// </summary>
        internal virtual void SetFillColor(Color value)
        {
            Fill = Owner.Drawing.GetFill(value);
            Childs?.ForEach(
                child => child.SetFillColor(value)
                );
        }

        /// <summary>
        /// Parent links a child created through AddChild. Group is a separate link that Root,
        /// GetRotator and GetZMaster follow.
        /// </summary>
        [DataMember]
        public Shape Parent { get; internal set; }

        [DataMember]
        public GroupShape Group { get; internal set; }

        /// <summary>
        /// AddChild creates the list only on the first child, and RemoveChild sets it back to null
        /// when the last child leaves. The list is therefore null rather than empty, which is why
        /// callers use Childs?.
        /// </summary>
        [DataMember]
        public List<Shape> Childs { get; private set; }

        [DataMember]
        public object Data { get; set; }

        [DataMember]
        public GridShape Grid { get; internal set; }

        /// <summary>
        /// Owner, Visual and the clone links carry no DataMember, so DataContract serialization
        /// leaves them out.
        /// </summary>
        public Page Owner { get; internal set; }

        public object Visual { get; set; }

        internal Shape ClonedShape { get; set; }

        internal Shape OriginalShape { get; set; }
        
        /// <summary>
        /// Bound ignores Angle. CalcBound gives the rotated extent.
        /// </summary>
        internal virtual Rect Bound => new Rect(X, Y, Width, Height);

        public virtual void Resize() { }

        /// <summary>
        /// Example: a 10×20 shape at (0,0) with pin (5,10) and Angle 90 has corners that rotate to
        /// (15,5), (15,15), (-5,15) and (-5,5). The result is about Rect(-5, 5, 20, 10).
        /// </summary>
        public static Rect CalcBound(Shape shape) =>
            CalcBound(shape.Angle, new _Point(shape.X + shape.PinX, shape.Y + shape.PinY),
                new _Point(shape.X, shape.Y),
                new _Point(shape.X + shape.Width, shape.Y),
                new _Point(shape.X + shape.Width, shape.Y + shape.Height),
                new _Point(shape.X, shape.Y + shape.Height)
            );

        /// <summary>
        /// Rotates each point about center and returns the axis-aligned box around the results. An
        /// empty points array makes First throw.
        /// </summary>
        public static Rect CalcBound(double angle, _Point center, params _Point[] points)
        {
            var list = new List<_Point>();
            foreach (var p in points)
            {
                var np = RotatePoint(new _Point(p.x, p.y), center, angle);
                list.Add(np);
            }

            var minPoint = list.OrderBy(p => p.x).First();
            var maxPoint = list.OrderBy(p => p.x).Last();
            var minY = list.OrderBy(p => p.y).First();
            var maxY = list.OrderBy(p => p.y).Last();

            return new Rect(minPoint.x, minY.y, maxPoint.x - minPoint.x, maxY.y - minY.y);
        }

        /// <summary>
        /// Standard 2D rotation by angle degrees: the point is shifted so center is the origin,
        /// multiplied by the sine and cosine matrix, then shifted back. Floating-point results such
        /// as cos 90° are only approximately zero.
        /// </summary>
        public static _Point RotatePoint(_Point point, _Point center, double angle)
        {
            double toRadians = Math.PI / 180;
            var (sin, cos) = (Math.Sin(toRadians * angle), Math.Cos(toRadians * angle));

            (double x, double y) = (point.x - center.x, point.y - center.y);
            (double nX, double nY) = (x * cos - y * sin, x * sin + y * cos);
            return new _Point(nX + center.x, nY + center.y);
        }

        /// <summary>
        /// Root and GetRotator climb only the Group chain and ignore Parent.
        /// </summary>
        internal virtual Shape Root => Group == null ? this : Group.Root;

        internal virtual Shape GetRotator() => Group == null ? this : Group.GetRotator();

        /// <summary>
        /// SavedIndex is filled by FillRemovedList and FillItemList. It has no DataMember, so it is
        /// not saved.
        /// </summary>
        public int SavedIndex { get; internal set; }

        /// <summary>
        /// This is a linear search of the owner's shape list. It gives -1 when the shape is not on
        /// the page and needs Owner to be set.
        /// </summary>
        public int _index => Owner.Shapes.IndexOf(this);

        public DebugInfo DebugInfo { get; set; }
    }
}

namespace Drawio
{
    [DataContract]
    public abstract class Widget : Shape
    {
        public Widget() { }

        public Widget(Page owner) : base(owner) { }

        /// <summary>
        /// Event is serialized together with the shape's other data members.
        /// </summary>
        [DataMember]
        public object Event;
    }
}


namespace Drawio
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    using Drawio.Shapes;
    using Media;

    public abstract partial class Shape
    {
        /// <summary>
        /// Reattaches the shape after deserialization and rebuilds the pins when both are zero. The
        /// base version does not use addedList.
        /// </summary>
        internal virtual void RestoreOnLoad(Page page, List<Shape> addedList)
        {
            Owner = page ?? throw new ArgumentNullException("page");

            if (PinX == 0 && PinY == 0)
                InitPins();
        }

        /// <summary>
        /// Puts the pin at the centre of the current size. The pin head is placed at the same
        /// horizontal offset and, once an owner is set, 20 units above the top edge.
        /// </summary>
        internal virtual void InitPins()
        {
            PinX = Width / 2;
            PinY = Height / 2;
            PinHeadX = PinX;

            if (Owner != null)
                PinHeadY = -20;
        }

        /// <summary>
        /// The base shape answers false for every handle id.
        /// </summary>
        internal virtual bool CanBuild(int id) => false;

        /// <summary>
        /// Duplicates are rejected. Because Parent is assigned before the duplicate check, a
        /// rejected call still leaves shape.Parent pointing here.
        /// </summary>
        internal virtual void AddChild(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            shape.Parent = this;

            if (Childs == null)
                Childs = new List<Shape>() { shape };
            else
            {
                if (Childs.Contains(shape))
                    throw new ArgumentException("уже добавлен");

                Childs.Add(shape);
            }
        }

        /// <summary>
        /// Throws when the shape has no children or shape is not among them. Removing the last
        /// child resets Childs to null.
        /// </summary>
        public virtual void RemoveChild(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException("shape");

            if (Childs == null)
                throw new Exception("childs == null");

            if (!Childs.Contains(shape))
                throw new ArgumentException("не в списке");

            shape.Parent = null;
            Childs.Remove(shape);

            if (Childs.Count == 0)
                Childs = null;
        }

        /// <summary>
        /// Swaps Pen and Fill for the instances the owning drawing hands back for them. This needs
        /// both Owner and Owner.Drawing.
        /// </summary>
        internal virtual void ReplaceResource()
        {
            if (Owner == null)
                throw new Exception();

            if (Owner.Drawing == null)
                throw new Exception();

            Pen = Owner.Drawing.GetPen(Pen);
            Fill = Owner.Drawing.GetFill(Fill);
        }

        /// <summary>
        /// Looks only at direct children. The result is null when there are no children at all, but
        /// an empty list when children exist and none is an input jack.
        /// </summary>
        public virtual IEnumerable<JackShape> GetInputs()
        {
            if (Childs == null)
                return null;

            List<JackShape> list = new List<JackShape>();
            foreach (var shape in Childs)
                if (shape is JackShape jack
                    && jack.side == JackSide.Input)
                    list.Add(jack);

            return list;
        }

        /// <summary>
        /// Works like GetInputs but keeps the output-side jacks instead.
        /// </summary>
        public virtual IEnumerable<JackShape> GetOutputs()
        {
            if (Childs == null)
                return null;

            List<JackShape> list = new List<JackShape>();
            foreach (var shape in Childs)
                if (shape is JackShape jack
                    && jack.side == JackSide.Output)
                    list.Add(jack);

            return list;
        }

        /// <summary>
        /// Uses strict comparisons, so a shape touching any edge of r does not count as inside.
        /// </summary>
        public virtual bool InsideRect(Rect r)
        {
            return r.X < X && r.Y < Y && r.X + r.Width > X + Width && r.Y + r.Height > Y + Height;
        }

        /// <summary>
        /// The inclusive version: touching edges counts as inside. Like InsideRect, it uses the
        /// unrotated Bound and ignores Angle.
        /// </summary>
        public virtual bool InsideOrOnBorderRect(Rect r)
        {
            if (r.X <= X && r.Y <= Y
                && r.Right >= Bound.Right
                && r.Bottom >= Bound.Bottom)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Shifts this shape and the whole subtree by the same offset. movedShapes is passed down
        /// for overrides; the base versions never read it.
        /// </summary>
        public virtual void Move(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            X += dx;
            Y += dy;

            Childs?.ForEach(
                c => c.MoveFromParent(dx, dy, movedShapes));
        }

        /// <summary>
        /// Replaces a nonzero delta with the distance to the next grid line in that direction.
        /// Example: X = 23 with step 10 gives mod 3, so a leftward dx becomes -3 (to 20) and a
        /// rightward dx becomes 7 (to 30). When the coordinate already sits on a grid line, or the
        /// delta is zero, the delta is returned unchanged.
        /// </summary>
        public (double dx, double dy) SnapToGrid(double dx, double dy, int step)
        {
            double mod = X % step;

            if (dx < 0)
            {
                if (mod != 0)
                    dx = -mod;
            }
            else if (dx > 0)
            {
                if (mod != 0)
                    dx = step - mod;
            }

            mod = Y % step;

            if (dy < 0)
            {
                if (mod != 0)
                    dy = -mod;
            }
            else if (dy > 0)
            {
                if (mod != 0)
                    dy = step - mod;
            }

            return (dx, dy);
        }

        /// <summary>
        /// The base behaviour matches Move. It is kept separate so subclasses can react differently
        /// to parent-driven moves.
        /// </summary>
        protected internal virtual void MoveFromParent(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            X += dx;
            Y += dy;

            Childs?.ForEach(
                c => c.MoveFromParent(dx, dy, movedShapes));
        }

        /// <summary>
        /// The shape itself moves as it would from its group, while its children receive
        /// parent-driven moves.
        /// </summary>
        protected internal virtual void MoveFromGroup(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            X += dx;
            Y += dy;

            Childs?.ForEach(
                c => c.MoveFromParent(dx, dy, movedShapes));
        }

        /// <summary>
        /// Width and Height are set before InitPins so the pins centre on the new size, and X and Y
        /// are set after. Children get the final rectangle through SizeFromParent, which does
        /// nothing in the base class.
        /// </summary>
        public virtual void Size(int id, double dx, double dy)
        {
            var result = CalculateSize(id, dx, dy, out _, out _);
            Width = result.Width;
            Height = result.Height;

            InitPins();

            X = result.X;
            Y = result.Y;

            Childs?.ForEach(
                shape => shape.SizeFromParent(result));
        }

        protected internal virtual void SizeFromParent(Rect bound) { }

        /// <summary>
        /// In the base version, center and org are unused. The handle offset is applied first, then
        /// scaled into the group's new bound.
        /// </summary>
        protected internal virtual void SizeFromGroup(Rect bound, int id, _Point offset, Rect oldBound, _Point center, _Point org)
        {
            var result = CalculateSizeFromBound(bound, id, oldBound, offset.x, offset.y, true);
            Width = result.Width;
            Height = result.Height;

            InitPins();

            X = result.X;
            Y = result.Y;

            Childs?.ForEach(
                shape => shape.SizeFromParent(result));
        }

        /// <summary>
        /// Scale factors are new over old bound size. Each side positions the shape relative to
        /// bound's top-left corner and, when isScaleGroupInGroup is set, scales its size as well.
        /// Example: bound.X = 0, old width 100, new width 200, shape at X = 30 with width 20 and no
        /// offset; handle 3 gives X = 60 and width 40.
        /// </summary>
        internal Rect CalculateSizeFromBound(Rect bound, int id, Rect oldBound, double dx, double dy, bool isScaleGroupInGroup)
        {
            double sx = bound.Width / oldBound.Width;
            double sy = bound.Height / oldBound.Height;

            Rect r = new Rect(X + dx, Y + dy, Width, Height);

            void North()
            {
                r.Y = bound.Y + ((r.Y - bound.Y) * sy);
                if (isScaleGroupInGroup)
                    r.Height *= sy;
            }

            void East()
            {
                r.X = bound.X + ((r.X - bound.X) * sx);
                if (isScaleGroupInGroup)
                    r.Width *= sx;
            }

            void South()
            {
                r.Y = bound.Y + ((r.Y - bound.Y) * sy);
                if (isScaleGroupInGroup)
                    r.Height *= sy;
            }

            void West()
            {
                r.X = bound.X + ((r.X - bound.X) * sx);
                if (isScaleGroupInGroup)
                    r.Width *= sx;
            }

            // The ids match CalculateSize: 0 top-left, then clockwise to 7 on the left. Any other
            // id only applies the offset and rounding.
            switch (id)
            {
                case 0: North(); West(); break;
                case 1: North(); break;
                case 2: North(); East(); break;
                case 3: East(); break;
                case 4: South(); East(); break;
                case 5: South(); break;
                case 6: South(); West(); break;
                case 7: West(); break;
            }

            // Rounds every edge to whole units.
            r.X = Math.Round(r.X);
            r.Y = Math.Round(r.Y);
            r.Width = Math.Round(r.Width);
            r.Height = Math.Round(r.Height);
            return r;
        }

        /// <summary>
        /// Brings the angle into the range (-360, 360) while keeping its sign, and snaps anything
        /// within one degree of zero to 0. Examples: 370 gives 10, -725 gives -5, 0.5 gives 0, and
        /// -90 stays -90.
        /// </summary>
        protected double NormalizeAngle(double angle)
        {
            while (angle >= 360)
                angle -= 360;

            while (angle <= -360)
                angle += 360;

            if (angle < 1 && angle > -1)
                angle = 0;

            return angle;
        }

        /// <summary>
        /// Only angles change: children get the same added angle, but their positions are not
        /// turned about this shape.
        /// </summary>
        public virtual void Rotate(int angle)
        {
            Angle = NormalizeAngle(Angle + angle);

            Childs?.ForEach(
                shape => shape.RotateFromParent(angle));
        }

        protected internal virtual void RotateFromParent(int angle)
        {
            Angle = NormalizeAngle(Angle + angle);

            Childs?.ForEach(
                shape => shape.RotateFromParent(angle));
        }

        protected internal virtual void RotateFromGroup(int angle)
        {
            Angle = NormalizeAngle(Angle + angle);

            Childs?.ForEach(
                shape => shape.RotateFromParent(angle));
        }

        /// <summary>
        /// Pre-order walk that collects every shape in the subtree which the policy allows. A shape
        /// the policy rejects is still searched for allowed children.
        /// </summary>
        internal virtual void AddIfCanChangeFillColor(List<Shape> list)
        {
            if (Policy.Shape.CanChangeFillColor(this))
                list.Add(this);

            Childs?.ForEach(
                s => s.AddIfCanChangeFillColor(list)
            );
        }

        internal virtual void AddIfCanChangePenColor(List<Shape> list)
        {
            if (Policy.Shape.CanChangePenColor(this))
                list.Add(this);

            Childs?.ForEach(
                s => s.AddIfCanChangePenColor(list)
            );
        }

        internal virtual void AddIfCanChangePenThickness(List<Shape> list)
        {
            if (Policy.Shape.CanChangePenThickness(this))
                list.Add(this);

            Childs?.ForEach(
                s => s.AddIfCanChangePenThickness(list)
            );
        }

        internal virtual void AddIfCanChangePenStyle(List<Shape> list)
        {
            if (Policy.Shape.CanChangePenStyle(this))
                list.Add(this);

            Childs?.ForEach(
                s => s.AddIfCanChangePenStyle(list)
            );
        }

        /// <summary>
        /// Adds this shape and every descendant once, in pre-order. selected is only checked for
        /// null. Contains makes each insertion a linear search.
        /// </summary>
        internal virtual void FillDeepList(List<Shape> selected, List<Shape> deepList)
        {
            if (selected == null)
                throw new ArgumentNullException("selected");

            if (deepList == null)
                throw new ArgumentNullException("deepList");

            if (!deepList.Contains(this))
                deepList.Add(this);

            Childs?.ForEach(
                c => c.FillDeepList(selected, deepList)
            );
        }

        /// <summary>
        /// As each shape is collected, it also records its current position in Owner.Shapes. If it
        /// has already left the page, that position is -1.
        /// </summary>
        internal virtual void FillRemovedList(List<Shape> selected, List<Shape> deletedList)
        {
            if (selected == null)
                throw new ArgumentNullException("selected");

            if (deletedList == null)
                throw new ArgumentNullException("deletedList");

            if (!deletedList.Contains(this))
                deletedList.Add(this);

            SavedIndex = _index;

            Childs?.ForEach(
                c => c.FillRemovedList(selected, deletedList)
            );
        }

        /// <summary>
        /// Unlike the two methods above, this does not recurse into children.
        /// </summary>
        internal virtual void FillItemList(List<Shape> itemList)
        {
            if (itemList == null)
                throw new ArgumentNullException("itemList");

            if (!itemList.Contains(this))
                itemList.Add(this);

            SavedIndex = _index;
        }

        /// <summary>
        /// The base shape adds no extra command when it is deleted.
        /// </summary>
        public virtual Command MakeDeleteSubCommand(DrawingEditor editor, List<Shape> deepList)
        {
            return null;
        }

        /// <summary>
        /// Binds the shape to the target page and re-requests its pen and fill from that page's
        /// drawing.
        /// </summary>
        public virtual void PasteTo(Page newOwner)
        {
            Owner = newOwner ?? throw new ArgumentNullException("newOwner");

            Pen = Owner.Drawing.GetPen(Pen);
            Fill = Owner.Drawing.GetFill(Fill);
        }

        /// <summary>
        /// Computes the rectangle that results from dragging handle id by (dx, dy), with a minimum
        /// size of one grid step (1 when snapping is off). Edges are held inside the page: left and
        /// top at 0, right and bottom at Owner.Width and Owner.Height. org returns the unrotated
        /// new top-left corner. center returns the new centre, rotated about the old pin when the
        /// shape is turned.
        /// </summary>
        public virtual Rect CalculateSize(int id, double dx, double dy, out _Point center, out _Point org, bool orig = true)
        {
            if (Owner == null)
                throw new Exception("Owner == null");

            if (Owner.Drawing == null)
                throw new Exception("Owner.Owner == null");

            int step = Owner.Drawing.IsSnapToGrid ? Owner.Drawing.GridStep : 1;
            Rect r = new Rect(X, Y, Width, Height);

            void North()
            {
                // The top edge may move up to 0 and down to one step short of the bottom. Example:
                // Y = 100, Height = 50, step 10, dy = -30 gives Y 70 and height 80; dy = 60 clamps
                // Y to 140 and height to 10.
                r.Y = Math.Min(Y + Height - step, Math.Max(r.Y + dy, 0));
                r.Height = Y + Height - r.Y;
            }

            void West()
            {
                r.X = Math.Min(X + Width - step, Math.Max(r.X + dx, 0));
                r.Width = X + Width - r.X;
            }

            void East()
            {
                // Width grows or shrinks but stays at least one step and never reaches past the
                // page's right edge.
                r.Width = Math.Max(step, Math.Min(r.Width + dx, Owner.Width - r.Left));
            }

            void South()
            {
                // Height is clamped like width in East, then rounded to the grid through Arrange,
                // which only this edge uses.
                r.Height = Arrange(Math.Max(step, Math.Min(r.Height + dy, Owner.Height - r.Top)));
            }

            switch (id)
            {
                case 0: { North(); West(); } break;
                case 1: { North(); } break;
                case 2: { North(); East(); } break;
                case 3: { East(); } break;
                case 4: { East(); South(); } break;
                case 5: { South(); } break;
                case 6: { West(); South(); } break;
                case 7: { West(); } break;
            }

            org = new _Point(r.X, r.Y);
            // For a rotated shape, the new centre is turned about the current pin. When orig is
            // set, the rectangle is moved so its centre lands there, which keeps the opposite edge
            // visually fixed.
            if (Angle != 0)
            {
                var center2 = new _Point(r.Width / 2, r.Height / 2);
                center = RotatePoint(
                                      new _Point(r.X + center2.x, r.Y + center2.y),
                                      new _Point(X + PinX, Y + PinY),
                                      Angle);
                if (orig)
                {
                    r.X = center.x - r.Width / 2;
                    r.Y = center.y - r.Height / 2;
                }
            }
            else
            {
                center = new _Point(r.X + r.Width / 2, r.Y + r.Height / 2);
            }

            r.X = Math.Round(r.X);
            r.Y = Math.Round(r.Y);
            r.Width = Math.Round(r.Width);
            r.Height = Math.Round(r.Height);
            return r;
        }

        /// <summary>
        /// Rounds x to the nearest multiple of the grid step after truncating it to an integer.
        /// Example: step 10 with 23.7 gives 20, 27 gives 30, and -23 gives -20.
        /// </summary>
        public double Arrange(double x)
        {
            if (Owner == null)
                throw new Exception("Owner == null");

            if (Owner.Drawing == null)
                throw new Exception("Owner.Owner == null");

            int step = Owner.Drawing.IsSnapToGrid ? Owner.Drawing.GridStep : 1;
            int half = step / 2;
            // A step of 1 gives half 0, so the value is only truncated toward its integer part.
            int mod = Math.Abs((int)x % step);

            if (mod < half || mod == 0)
            {
                if (x < 0)
                    x = (int)x + mod;
                else
                    x = (int)x - mod;
            }
            else
            {
                if (x < 0)
                    x = (int)x - (step - mod);
                else
                    x = (int)x + (step - mod);
            }

            return x;
        }

        /// <summary>
        /// Sets the shape to the smallest box around the points, without re-centring the pins. An
        /// empty list throws, and a single point gives zero size.
        /// </summary>
        protected void SetBoundFromPoints(List<_Point> points)
        {
            var (x1, x2, y1, y2) = (points[0].x, points[0].x, points[0].y, points[0].y);

            for (int i = 1; i < points.Count; ++i)
            {
                x1 = Math.Min(x1, points[i].x);
                x2 = Math.Max(x2, points[i].x);
                y1 = Math.Min(y1, points[i].y);
                y2 = Math.Max(y2, points[i].y);
            }

            X = x1;
            Y = y1;
            Width = x2 - x1;
            Height = y2 - y1;
        }

        /// <summary>
        /// Same computation as SetBoundFromPoints, but it returns the box instead of assigning it.
        /// </summary>
        public Rect GetBoundFromPoints(List<_Point> points)
        {
            var (x1, x2, y1, y2) = (points[0].x, points[0].x, points[0].y, points[0].y);

            for (int i = 1; i < points.Count; ++i)
            {
                x1 = Math.Min(x1, points[i].x);
                x2 = Math.Max(x2, points[i].x);
                y1 = Math.Min(y1, points[i].y);
                y2 = Math.Max(y2, points[i].y);
            }

            return new Rect(x1, y1, x2 - x1, y2 - y1);
        }

        /// <summary>
        /// Shrinks the move so the rotated bound stays on the page. Example: bound.X = 5 with dx =
        /// -8 gives -5, and bound.Right = 790 on an 800-wide page with dx = 20 gives 10. A zero
        /// delta on a shape already past the right or bottom edge becomes a pull back inside. The
        /// base version ignores rx, ry and textMeter.
        /// </summary>
        public virtual void CheckBorders(ref double dx, ref double dy, ref double rx, ref double ry, TextMeter textMeter)
        {
            var bound = Shape.CalcBound(this);

            if (dx < 0)
                dx = (bound.X + dx < 0) ? -bound.X : dx;
            else
                dx = ((bound.Right + dx > Owner.Width)) ? Owner.Width - bound.Right : dx;

            if (dy < 0)
                dy = (bound.Y + dy < 0) ? -bound.Y : dy;
            else
                dy = ((bound.Bottom + dy > Owner.Height)) ? Owner.Height - bound.Bottom : dy;
        }

        /// <summary>
        /// Flattens the subtree in pre-order: the shape first, then each child's own list.
        /// </summary>
        public virtual List<Shape> GetZOrderList()
        {
            var res = new List<Shape> { this };
            Childs?.ForEach(c => res.AddRange(c.GetZOrderList()));
            return res;
        }

        /// <summary>
        /// Starts from this shape's own index. When there are children, each child's result
        /// overwrites the value, so the last child's index is returned. The base version ignores
        /// order.
        /// </summary>
        public virtual int GetZIndex(ZOrder order)
        {
            int res = Owner.Shapes.IndexOf(this);
            Childs?.ForEach(c => res = c.GetZIndex(order));
            return res;
        }

        /// <summary>
        /// Returns this shape's own fill if it has one; otherwise searches the children depth-first
        /// and returns the first fill found.
        /// </summary>
        public virtual Fill FindFirstFill()
        {
            if (Fill != null)
                return Fill;

            if (Childs == null)
                return null;

            foreach (var child in Childs)
            {
                var fill = child.FindFirstFill();
                if (fill != null)
                    return fill;
            }

            return null;
        }

        /// <summary>
        /// The base shape has no font of its own, so it only searches the children depth-first.
        /// </summary>
        public virtual Font FindFirstFont()
        {
            if (Childs == null)
                return null;

            foreach (var child in Childs)
            {
                var f = child.FindFirstFont();
                if (f != null)
                    return f;
            }

            return null;
        }

        /// <summary>
        /// The base versions of the font setters only forward the change to the children.
        /// </summary>
        public virtual void SetupFontForeground(Color value)
        {
            Childs?.ForEach(c => c.SetupFontForeground(value));
        }

        public virtual void SetupFontFamily(string value)
        {
            Childs?.ForEach(c => c.SetupFontFamily(value));
        }

        public virtual void SetupFontSize(double value)
        {
            Childs?.ForEach(c => c.SetupFontSize(value));
        }

        public virtual void SetupFontStyle(FontStyles style, bool isOn)
        {
            Childs?.ForEach(c => c.SetupFontStyle(style, isOn));
        }

        public virtual void FillTextShapes(List<TextShape> list, FontProperties props) => Childs?.ForEach(
                c => c.FillTextShapes(list, props)
            );

        /// <summary>
        /// Climbs to the topmost ancestor. At each level Parent is followed before Group, and the
        /// climb stops at a shape that has neither.
        /// </summary>
        public virtual Shape GetZMaster()
        {
            if (Parent == null)
            {
                if (Group == null)
                    return this;
                else
                    return Group.GetZMaster();
            }
            else
                return Parent.GetZMaster();
        }

        /// <summary>
        /// Inserts this shape at index, with its descendants in consecutive slots after it, and
        /// returns the next free index. Example: index 4 with two childless children fills slots 4,
        /// 5 and 6 and returns 7.
        /// </summary>
        internal virtual int RiseInGroup(int index)
        {
            Owner.Shapes.Insert(index++, this);

            Childs?.ForEach(c => index = c.RiseInGroup(index));

            return index;
        }

        /// <summary>
        /// Removes the shape and every descendant from the page's shape list.
        /// </summary>
        internal virtual void RiseRemoveFromPage()
        {
            Owner.Shapes.Remove(this);

            Childs?.ForEach(c => c.RiseRemoveFromPage());
        }

        /// <summary>
        /// Direct children are inserted at index + 1, index + 2 and so on, in child order.
        /// </summary>
        internal virtual void OrderCancel(int index)
        {
            Owner.Shapes.Insert(index, this);

            int childIndex = index;
            Childs?.ForEach(c => c.OrderCancel(++childIndex));
        }

        /// <summary>
        /// Matches the exact runtime type only, so a subclass of type does not count, anywhere in
        /// the subtree.
        /// </summary>
        public virtual bool Contains(Type type)
        {
            if (GetType() == type)
                return true;

            if (Childs != null)
            {
                foreach (var child in Childs)
                {
                    if (child.Contains(type))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives how far the dragged handle's corner or edge sits past the previous grid line on
        /// each axis. An axis the handle does not move stays 0, and id -1 is treated like the
        /// top-left handle. Example: X = 23 with step 10 gives dx = 3 for handle 0.
        /// </summary>
        public virtual (double dx, double dy) GetSizePort(int id, int step)
        {
            double dx = 0, dy = 0;

            switch (id)
            {
                case -1:
                case 0: { dx = X % step; dy = Y % step; } break;
                case 1: { dy = Y % step; } break;
                case 2: { dx = (X + Width) % step; dy = Y % step; } break;
                case 3: { dx = (X + Width) % step; } break;
                case 4: { dx = (X + Width) % step; dy = (Y + Height) % step; } break;
                case 5: { dy = (Y + Height) % step; } break;
                case 6: { dx = X % step; dy = (Y + Height) % step; } break;
                case 7: { dx = X % step; } break;
            }

            return (dx, dy);
        }
    }
}

/*
 * Treats a list of shapes as one block whose box is the union of its members' bounds, and passes
 * styling, moving, sizing, rotation, copying and z-order work on to each member in items and, for
 * most operations, to the attached Childs. The constructor sorts the members by their position in
 * the owning page's Shapes list, then computes the bound, then the pins, then sets pen and fill.
 * Changes cascade down the tree: a group calls MoveFromGroup, SizeFromGroup or RotateFromGroup on
 * each member, and a member that is itself a group repeats this for its own members. The z-order
 * helpers insert or remove the group together with its whole subtree in the page list, placing
 * them at consecutive indices.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
    [DataContract]
    public sealed class GroupShape: Shape
    {
        /// <summary>
        /// Leaves items null; Copy assigns the list afterwards, and the null-conditional calls
        /// below allow for a group that has no item list.
        /// </summary>
        public GroupShape() : base() { }

        /// <summary>
        /// shapes must contain at least one shape, because CalcBound reads items[0]; a shape that
        /// is not in Owner.Shapes gets IndexOf -1 and so sorts first.
        /// </summary>
        public GroupShape(Page owner, List<Shape> shapes, Pen pen, Fill fill) : base(owner)
        {
            // Sorting by page index keeps the members in drawing order; for example, shapes at
            // page indices 5, 2 and 9 are stored in the order 2, 5, 9.
            items = shapes.OrderBy(s => Owner.Shapes.IndexOf(s)).ToList();
            CalcBound();
            InitPins();
            Pen = pen;
            Fill = fill;
        }

        /// <summary>
        /// Starts from the first member's Bound and widens it with each further member, then copies
        /// the result into the group's own X, Y, Width and Height; an empty item list makes
        /// items[0] throw ArgumentOutOfRangeException.
        /// </summary>
        private void CalcBound()
        {
            var b = items[0].Bound;
            for(int i = 1; i < items.Count; i++)
            {
                var r = items[i].Bound;
                b = CombineRect(b, r);
            }
            X = b.X;
            Y = b.Y;
            Width = b.Width;
            Height = b.Height;
        }

        /// <summary>
        /// Returns the smallest rectangle that covers both inputs; for example, (0,0,10,10)
        /// combined with (5,-2,10,4) gives X 0, Y -2, Width max(10,15)-0 = 15 and Height
        /// max(10,2)-(-2) = 12.
        /// </summary>
        private Rect CombineRect(Rect r1, Rect r2)
        {
            var r = new Rect
            {
                X = Math.Min(r1.Left, r2.Left),
                Y = Math.Min(r1.Top, r2.Top)
            };
            r.Width = Math.Max(r1.Right, r2.Right) - r.X;
            r.Height = Math.Max(r1.Bottom, r2.Bottom) - r.Y;
            return r;
        }

        /// <summary>
        /// The group's members, serialized under the name "it" and kept in page drawing order by
        /// the constructor.
        /// </summary>
        [DataMember(Name = "it")]
        public List<Shape> items;

        /// <summary>
        /// Rebuilds the box and pins from the members' current bounds, so it must run after members
        /// have changed on their own for the group frame to match them again.
        /// </summary>
        public override void Resize()
        {
            CalcBound();
            InitPins();
        }

        /// <summary>
        /// Each setter changes the group's own pen or fill first and then recurses into every
        /// member, so nested groups pass the value all the way down.
        /// </summary>
        internal override void SetPenColor(Color value)
        {
            base.SetPenColor(value);
            items?.ForEach(item => item.SetPenColor(value));
        }
        internal override void SetPenStyle(LineType value)
        {
            base.SetPenStyle(value);
            items?.ForEach(item => item.SetPenStyle(value));
        }
        internal override void SetPenThickness(double value)
        {
            base.SetPenThickness(value);
            items?.ForEach(item => item.SetPenThickness(value));
        }
        internal override void SetFillColor(Color value)
        {
            base.SetFillColor(value);
            items?.ForEach(item => item.SetFillColor(value));
        }

        /// <summary>
        /// Climbs through the Group links to the outermost enclosing group; a group that sits in no
        /// other group is its own root.
        /// </summary>
        internal override Shape Root
        {
            get
            {
                if (Group != null)
                    return Group.Root;
                return this;
            }
        }

        /// <summary>
        /// Double dispatch: the call on visitor and factory resolves to their GroupShape overloads.
        /// </summary>
        override internal void Apply(IShapeVisitor visitor, params object[] list) => visitor.Visit(this, list);
        override internal object CreateUIElement(IElementFactory factory) => factory.CreateUIElement(this);

        /// <summary>
        /// Builds a clone with the same geometry, style, angle and pin values, but with no owner
        /// page; OriginalShape and ClonedShape link the original and the copy to each other.
        /// SavedIndex takes the live _index while the original sits on a page, and otherwise
        /// carries the earlier SavedIndex forward, so copying a copy keeps its index. The clone is
        /// added to frag.deepList and frag.pastList before its members, so in those lists it comes
        /// ahead of its members.
        /// </summary>
        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
        {
            GroupShape clone = new GroupShape()
            {
                X = this.X,
                Y = this.Y,
                Width = this.Width,
                Height = this.Height,
                Pen = this.Pen.Clone(),
                Fill = this.Fill.Clone(),
                Owner = null,
                OriginalShape = this,
                SavedIndex = this.Owner == null ? this.SavedIndex : this._index,
                Data = this.Data,
                Angle = this.Angle,
                PinHeadX = PinHeadX,
                PinHeadY = PinHeadY,
                PinX = PinX,
                PinY = PinY
            };
            ClonedShape = clone;
            // A new list, so the clone's members are separate from the original's.
            clone.items = new List<Shape>();
            frag.deepList.Add(clone);
            frag.pastList.Add(clone);
            // Each member's Copy registers itself in the same fragment, so the fragment lists end
            // up holding the whole copied subtree.
            items.ForEach(
                i =>
                {
                    clone.items.Add(i.Copy(frag, selected));
                }
                );
            Childs?.ForEach(
                c =>
                {
                    clone.AddChild(c.Copy(frag, selected));
                }
            );
            return clone;
        }

        /// <summary>
        /// The group's own check runs first and then each member's, so one call collects every
        /// shape in the subtree that can take the change.
        /// </summary>
        internal override void AddIfCanChangeFillColor(List<Shape> list)
        {
            base.AddIfCanChangeFillColor(list);
            items?.ForEach(s => s.AddIfCanChangeFillColor(list));
        }
        internal override void AddIfCanChangePenColor(List<Shape> list)
        {
            base.AddIfCanChangePenColor(list);
            items?.ForEach(s => s.AddIfCanChangePenColor(list));
        }
        internal override void AddIfCanChangePenThickness(List<Shape> list)
        {
            base.AddIfCanChangePenThickness(list);
            items?.ForEach(s => s.AddIfCanChangePenThickness(list));
        }
        internal override void AddIfCanChangePenStyle(List<Shape> list)
        {
            base.AddIfCanChangePenStyle(list);
            items?.ForEach(s => s.AddIfCanChangePenStyle(list));
        }

        /// <summary>
        /// Same recursion for the deep list and the removal list: the group's own handling first,
        /// then each member with the same selection.
        /// </summary>
        internal override void FillDeepList(List<Shape> selected, List<Shape> deepList)
        {
            base.FillDeepList(selected, deepList);
            items?.ForEach(c => c.FillDeepList(selected, deepList));
        }
        internal override void FillRemovedList(List<Shape> selected, List<Shape> deletedList)
        {
            base.FillRemovedList(selected, deletedList);
            items?.ForEach(c => c.FillRemovedList(selected, deletedList));
        }

        /// <summary>
        /// Adds the group's own entry and then every member's entries, depth first.
        /// </summary>
        internal override void FillItemList(List<Shape> itemList)
        {
            base.FillItemList(itemList);
            items?.ForEach(c => c.FillItemList(itemList));
        }

        /// <summary>
        /// The group moves itself through the base class, then each member shifts by the same dx,
        /// dy through MoveFromGroup, with the same movedShapes set passed along.
        /// </summary>
        public override void Move(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            base.Move(dx, dy, movedShapes);
            items?.ForEach((i) => i.MoveFromGroup(dx, dy, movedShapes));
        }

        /// <summary>
        /// When the group hangs as a child of another shape that moves, it drags its members along
        /// in the same way.
        /// </summary>
        override protected internal void MoveFromParent(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            base.MoveFromParent(dx, dy, movedShapes);
            items?.ForEach((i) => i.MoveFromGroup(dx, dy, movedShapes));
        }
        override protected internal void MoveFromGroup(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            base.MoveFromGroup(dx, dy, movedShapes);
            items?.ForEach((i) => i.MoveFromGroup(dx, dy, movedShapes));
        }

        /// <summary>
        /// id picks the sizing handle. oldBound is read before any field changes, so members can be
        /// placed relative to the old frame. The group sets its new size, rebuilds its pins and
        /// then takes the new position; children follow through SizeFromParent, and members follow
        /// through SizeFromGroup with the shift, old bound, center and origin.
        /// </summary>
        override public void Size(int id, double dx, double dy)
        {
            var oldBound = Bound;
            Rect r = CalculateSizeGroup(id, dx, dy, out var offset, out var center, out var org);
            Width = r.Width;
            Height = r.Height;
            InitPins();
            X = r.X;
            Y = r.Y;
            Childs?.ForEach(shape => shape.SizeFromParent(r));
            items?.ForEach(shape => shape.SizeFromGroup(r, id, offset, oldBound, center, org));
        }

        /// <summary>
        /// The offset is how far the top-left corner moved; for example, a bound at (10,20) resized
        /// to start at (4,20) gives offset (-6,0). Bound is still the old frame here, because Size
        /// calls this before changing X and Y.
        /// </summary>
        public Rect CalculateSizeGroup(int id, double dx, double dy, out _Point offset, out _Point center, out _Point org)
        {
            var r = CalculateSize(id, dx, dy, out center, out org, true);
            offset = new _Point(r.X - Bound.X, r.Y - Bound.Y);
            return r;
        }

        /// <summary>
        /// A nested group derives its own new rectangle from the outer group's new and old bounds,
        /// passing Policy.Shape.IsScaleGroupInGroup to the calculation. It then recomputes offset
        /// from its own old bound, so its members are moved relative to this group rather than to
        /// the outer one.
        /// </summary>
        override protected internal void SizeFromGroup(Rect bound, int id, _Point offset, Rect oldBound, _Point center, _Point org)
        {
            var myOldBound = Bound;
            var r = CalculateSizeFromBound(bound, id, oldBound, offset.x, offset.y, Policy.Shape.IsScaleGroupInGroup);
            Width = r.Width;
            Height = r.Height;
            InitPins();
            X = r.X;
            Y = r.Y;
            offset = new _Point(r.X - myOldBound.X, r.Y - myOldBound.Y);
            Childs?.ForEach(shape => shape.SizeFromParent(r));
            items?.ForEach(shape => shape.SizeFromGroup(r, id, offset, myOldBound, center, org));
        }

        override public void Rotate(int angle)
        {
            // The angle, the children and the members are rotated.
            Angle = NormalizeAngle(Angle + angle);
            Childs?.ForEach(shape => shape.RotateFromParent(angle));
            items?.ForEach(shape => shape.RotateFromGroup(angle));
        }

        /// <summary>
        /// Only the angle and the attached children turn here; the members in items are not visited
        /// in this path.
        /// </summary>
        override protected internal void RotateFromParent(int angle)
        {
            Angle = NormalizeAngle(Angle + angle);
            Childs?.ForEach(shape => shape.RotateFromParent(angle));
        }

        /// <summary>
        /// Reached from an enclosing group: turns itself, its children and its members, so the
        /// rotation reaches every level of nesting.
        /// </summary>
        override protected internal void RotateFromGroup(int angle)
        {
            Angle = NormalizeAngle(Angle + angle);
            Childs?.ForEach(shape => shape.RotateFromParent(angle));
            items?.ForEach(shape => shape.RotateFromGroup(angle));
        }

        /// <summary>
        /// Searches depth first, members before children, and returns the first non-null fill; it
        /// returns null when no shape in the subtree has one.
        /// </summary>
        public override Fill FindFirstFill()
        {
            if (items != null)
            {
                foreach (Shape s in items)
                {
                    Fill f = s.FindFirstFill();
                    if (f != null)
                        return f;
                }
            }
            if (Childs != null)
            {
                foreach (Shape s in Childs)
                {
                    Fill f = s.FindFirstFill();
                    if (f != null)
                        return f;
                }
            }
            return null;
        }
        /// <summary>
        /// Searches children before members, the reverse of FindFirstFill, and returns null when
        /// nothing has a font.
        /// </summary>
        public override Font FindFirstFont()
        {
            if (Childs != null)
            {
                foreach (Shape s in Childs)
                {
                    Font f = s.FindFirstFont();
                    if (f != null)
                        return f;
                }
            }
            foreach (Shape s in items)
            {
                Font f = s.FindFirstFont();
                if (f != null)
                    return f;
            }
            return null;
        }

        /// <summary>
        /// The group applies no font of its own; each font setter only forwards the value to
        /// children and then to members.
        /// </summary>
        public override void SetupFontForeground(Color value)
        {
            Childs?.ForEach(c => c.SetupFontForeground(value));
            items?.ForEach(i => i.SetupFontForeground(value));
        }
        public override void SetupFontFamily(string value)
        {
            Childs?.ForEach(c => c.SetupFontFamily(value));
            items?.ForEach(i => i.SetupFontFamily(value));
        }
        public override void SetupFontSize(double value)
        {
            Childs?.ForEach(c => c.SetupFontSize(value));
            items?.ForEach(i => i.SetupFontSize(value));
        }
        public override void SetupFontStyle(FontStyles style, bool isOn)
        {
            Childs?.ForEach(c => c.SetupFontStyle(style, isOn));
            items?.ForEach(i => i.SetupFontStyle(style, isOn));
        }

        /// <summary>
        /// Collects text shapes from children and then from members, with no policy check for the
        /// group itself.
        /// </summary>
        public override void FillTextShapes(List<TextShape> list, FontProperties props)
        {
            Childs?.ForEach(c => c.FillTextShapes(list, props));
            items?.ForEach(c => c.FillTextShapes(list, props));
        }

        /// <summary>
        /// Pre-order listing: the group, then each member's subtree, then each child's subtree; for
        /// example, group G with members A, B and child C gives G, A's list, B's list, C's list.
        /// </summary>
        public override List<Shape> GetZOrderList()
        {
            List<Shape> res = new List<Shape>();
            res.Add(this);
            items.ForEach(c => res.AddRange(c.GetZOrderList()));
            Childs?.ForEach(c => res.AddRange(c.GetZOrderList()));
            return res;
        }

        /// <summary>
        /// iItem ends as the value returned by the last member, and iChild as the value returned by
        /// the last child. With no children, iChild stays at the group's own index; for example,
        /// own index 3, last member returning 7 and no Childs gives 7.
        /// </summary>
        public override int GetZIndex(ZOrder order)
        {
            int ownIndex = Owner.Shapes.IndexOf(this);
            int iItem = ownIndex;
            this.items.ForEach((c) => iItem = c.GetZIndex(order));
            int iChild = ownIndex;
            Childs?.ForEach((c) => iChild = c.GetZIndex(order));
            return Math.Max(iItem, iChild);
        }

        /// <summary>
        /// Inserts the group at index, then its children, then its members, each call taking the
        /// next free slot and returning the slot after it; the result is the index that follows the
        /// last inserted shape.
        /// </summary>
        override internal int RiseInGroup(int index)
        {
            Owner.Shapes.Insert(index++, this);
            Childs?.ForEach((c) => index = c.RiseInGroup(index));
            items.ForEach(c => index = c.RiseInGroup(index));
            return index;
        }

        /// <summary>
        /// Removes the group from the page list and then every member and child subtree.
        /// </summary>
        override internal void RiseRemoveFromPage()
        {
            Owner.Shapes.Remove(this);
            items.ForEach(c => c.RiseRemoveFromPage());
            Childs?.ForEach((c) => c.RiseRemoveFromPage());
        }

        /// <summary>
        /// Puts the group back at index and hands the members, then the children, the following
        /// slots; for example, index 2 with members A, B and child C gives A slot 3, B slot 4 and C
        /// slot 5.
        /// </summary>
        override internal void OrderCancel(int index)
        {
            Owner.Shapes.Insert(index, this);
            var childIndex = index;
            items.ForEach(c => c.OrderCancel(++childIndex));
            Childs?.ForEach((c) => c.OrderCancel(++childIndex));
        }

        /// <summary>
        /// True when any child or member subtree contains the type; the group's own type is not
        /// tested here.
        /// </summary>
        public override bool Contains(Type type)
        {
            if (Childs != null)
                foreach (Shape c in Childs)
                    if (c.Contains(type)) return true;
            foreach (var item in items)
                if (item.Contains(type)) return true;
            return false;
        }
    }
}

/*
 * Models a connection port attached to one side of a parent shape. It keeps a list of connectors,
 * limited to one on the input side. On the output side it also keeps a list of hubs, which is
 * repositioned through ShapeTools.SetHubsPositions after each connector or hub change made through
 * the public methods. Its position is stored as offsets from the parent's edge: Moving recomputes
 * offx and offy from the current position, GetSizeFromParent rebuilds the jack's square from them
 * when the parent resizes, and both paths notify connectors through JackUpdated.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
    [DataContract]
    public sealed class JackShape : Shape
    {
        /// <summary>
        /// Fixed width used by GetSizePort for input jacks; the per-instance square size is held in
        /// the size field.
        /// </summary>
        public const int SIZE = 10;

        /// <summary>
        /// Input or output; only an Output jack may hold hubs, and only an Input jack is limited to
        /// one connector.
        /// </summary>
        [DataMember(Name = "sd")]
        public JackSide side;

        /// <summary>
        /// Null while the jack has no connectors; RemoveConnector resets it to null when the last
        /// one goes, so readers of conns or Conns must allow for null.
        /// </summary>
        [DataMember(Name = "cn")]
        internal List<ConnShape> conns { get; private set; }

        public IList<ConnShape> Conns => conns;

        /// <summary>
        /// Vertical distance from the parent's top edge; kept up to date by Moving and used by
        /// GetSizeFromParent.
        /// </summary>
        [DataMember(Name = "fy")]
        public double offy;

        /// <summary>
        /// Horizontal offset from the parent's left edge (input, counted with size) or right edge
        /// (output); the worked numbers are at Moving.
        /// </summary>
        [DataMember(Name = "fx")]
        public double offx;

        /// <summary>
        /// Hubs on an output jack; may be null until the first hub is registered.
        /// </summary>
        [DataMember(Name = "hb")]
        internal List<HubShape> hubs { get; private set; }

        public IEnumerable<HubShape> Hubs => hubs;

        /// <summary>
        /// Side length of the jack's square when it is rebuilt from the parent's bound.
        /// </summary>
        [DataMember(Name = "sz")]
        public int size;

        /// <summary>
        /// A jack does not rotate on its own; rotation requests go to the shape it is attached to.
        /// </summary>
        override internal Shape GetRotator() => Parent.GetRotator();

        public JackShape() : base() { }
        public JackShape(Page owner) : base(owner) { }

        public bool MayHaveHubs => side == JackSide.Output;

        #region для слоя Fix

        /// <summary>
        /// These calls change the hub list without calling SetHubsPositions; Fix_AddHub still
        /// throws on an input jack and ignores a hub that is already listed.
        /// </summary>
        internal void Fix_ClearHubs()
        {
            hubs?.Clear();
        }

        internal void Fix_AddHub(HubShape hub)
        {
            if (!MayHaveHubs) throw new Exception();
            if (hubs == null)
                hubs = new List<HubShape>();
            if (!hubs.Contains(hub))
                hubs.Add(hub);
        }

        #endregion

        /// <summary>
        /// A jack counts as selected when the outermost root of its parent is in the selection; a
        /// null selection gives false.
        /// </summary>
        public bool IsSelected(IEnumerable<Shape> selected)
        {
            return selected != null && selected.Contains(Parent.Root);
        }

        /// <summary>
        /// After the base step, each connector is marked for deletion when it belongs to a
        /// different root than the jack's parent and is not itself selected, so connectors that
        /// lead out of a removed block go with it.
        /// </summary>
        internal override void FillRemovedList(List<Shape> selected, List<Shape> deletedList)
        {
            if (selected == null) throw new ArgumentNullException("selected");
            if (deletedList == null) throw new ArgumentNullException("deletedList");

            base.FillRemovedList(selected, deletedList); // Джек не является корнем, поэтому в эту функцию здесь не заходит

            conns?.ForEach((conn) =>
            {
                // Если коннектор еще не в списке на удаление
                // И исходный элемент не выделен
                if (conn.Root != Parent.Root && !selected.Contains(conn))
                    deletedList.Add(conn);
            });
        }

        #region Для паттерна Visitor

        override internal void Apply(IShapeVisitor visitor, params object[] list) => visitor.Visit(this, list);
        override internal object CreateUIElement(IElementFactory factory) => factory.CreateUIElement(this);

        #endregion

        #region Для паттерна Composite

        // добавление внутреннего объекта
        public void AddConnector(ConnShape conn)
        {
            // A null or already attached connector throws, and an input jack that already has a
            // connector throws. On an output jack, the connector's hub is registered once in hubs
            // before the connector is appended, and the hubs are then repositioned.
            if (conn == null) throw new ArgumentNullException("conn");
            if (conns != null && conns.Contains(conn)) throw new ArgumentException("уже добавлен");
            if (side == JackSide.Input)
            {
                if (conns?.Count == 1)
                {
                    // попытка добавить сущность во вход, находящийся в подключенном состоянии
                    // входной джек может иметь не более одного соединения
                    // для добавления нового подключения сначала удалите старое
                    throw new Exception("Защита от добавления во вход второго подключения");
                }
            }
            if (conns == null)
                conns = new List<ConnShape>();
            if (!conns.Contains(conn))
            {
                if (conn.Hub != null && MayHaveHubs)
                {
                    if (hubs == null)
                        hubs = new List<HubShape>();
                    if (!hubs.Contains(conn.Hub))
                        hubs.Add(conn.Hub);
                }
                conns.Add(conn);
                if (MayHaveHubs)
                    ShapeTools.SetHubsPositions(this, false);
            }
        }

        /// <summary>
        /// Same rules as AddConnector, but places the connector at index, which List.Insert
        /// requires to lie between 0 and the current count.
        /// </summary>
        public void InsertConnector(int index, ConnShape conn)
        {
            if (conn == null) throw new ArgumentNullException("conn");
            if (conns != null && conns.Contains(conn)) throw new ArgumentException("уже добавлен");
            if (side == JackSide.Input)
            {
                if (conns?.Count == 1)
                {
                    // попытка добавить сущность во вход, находящийся в подключенном состоянии
                    // входной джек может иметь не более одного соединения
                    // для добавления нового подключения сначала удалите старое
                    throw new Exception("Защита от добавления во вход второго подключения");
                }
            }
            if (conns == null)
                conns = new List<ConnShape>();
            if (!conns.Contains(conn))
            {
                if (conn.Hub != null && MayHaveHubs)
                {
                    if (hubs == null)
                        hubs = new List<HubShape>();
                    if (!hubs.Contains(conn.Hub))
                        hubs.Add(conn.Hub);
                }
                conns.Insert(index, conn);
                if (MayHaveHubs)
                    ShapeTools.SetHubsPositions(this, false);
            }
        }

        /// <summary>
        /// Throws when the jack has no connector list; a connector that is not attached is ignored.
        /// Its hub is dropped along with it, and an output jack repositions its remaining hubs.
        /// </summary>
        public void RemoveConnector(ConnShape conn)
        {
            if (conn == null) throw new ArgumentNullException("conn");
            if (conns == null) throw new Exception("у джека нет коннекторов");
            if (conns.Contains(conn))
            {
                if (conn.Hub != null && hubs != null && hubs.Contains(conn.Hub))
                {
                    hubs.Remove(conn.Hub);
                }
                conns.Remove(conn);
                if (MayHaveHubs)
                    ShapeTools.SetHubsPositions(this, false);
            }
            if (conns.Count == 0)
                conns = null;
        }
        #endregion

        /// <summary>
        /// The side check runs before the null check, so an input jack throws the general exception
        /// even for a null hub; a hub already in the list is not added again and causes no
        /// repositioning.
        /// </summary>
        public void AddHub(HubShape hub)
        {
            if (!MayHaveHubs) throw new Exception("хабы можно добавлять только к джекам-источникам");
            if (hub == null) throw new ArgumentNullException("hub");
            if (hubs == null)
                hubs = new List<HubShape>();
            if (!hubs.Contains(hub))
            {
                hubs.Add(hub);
                ShapeTools.SetHubsPositions(this, false);
            }
        }

        /// <summary>
        /// Throws on an input jack, on a null hub and when the jack has no hub list; a hub that is
        /// not listed is ignored without repositioning.
        /// </summary>
        public void RemoveHub(HubShape hub)
        {
            if (!MayHaveHubs) throw new Exception("хабы можно удалять только из джеков-источников");
            if (hub == null) throw new ArgumentNullException("hub");
            if (hubs == null) throw new Exception();
            if (hubs.Contains(hub))
            {
                hubs.Remove(hub);
                ShapeTools.SetHubsPositions(this, false);
            }
        }

        /// <summary>
        /// The clone copies side, offsets and size but no connectors or hubs, so it starts
        /// unconnected.
        /// </summary>
        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
        {
            var clonedJack = new JackShape()
            {
                X = this.X,
                Y = this.Y,
                Width = this.Width,
                Height = this.Height,
                Pen = this.Pen.Clone(),
                Fill = this.Fill.Clone(),
                Owner = null,
                OriginalShape = this,
                side = this.side,
                offx = this.offx,
                offy = this.offy,
                size = this.size,
                SavedIndex = this.Owner == null ? this.SavedIndex : this._index,
                Data = this.Data
            };
            ClonedShape = clonedJack;
            frag.deepList.Add(ClonedShape);
            frag.pastList.Add(ClonedShape);
            Childs?.ForEach(c => ClonedShape.AddChild(c.Copy(frag, selected)));
            return ClonedShape;
        }

        /// <summary>
        /// An output jack connects at its top-right corner (X + Width, Y), and an input jack at its
        /// top-left corner (X, Y).
        /// </summary>
        public _Point GetConnectionPoint()
        {
            if (side != JackSide.Input)
                return new _Point(X + Width, Y);
            return new _Point(X, Y);
        }

        public override void Move(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            base.Move(dx, dy, movedShapes);
            Moving(movedShapes, dx, dy);
        }

        override protected internal void MoveFromParent(double dx, double dy, IEnumerable<Shape> movedShapes)
        {
            base.MoveFromParent(dx, dy, movedShapes);
            Moving(movedShapes, dx, dy);
        }

        /// <summary>
        /// Recomputes the offsets from the new position. For an output jack on a parent with X 100
        /// and Width 50, a jack X of 152 gives offx 2; for an input jack with size 10, a jack X of
        /// 88 gives 88 + 10 - 100 = -2. A connector that is not being moved is updated only when it
        /// belongs to another root. A moved connector is updated only when the parent of its other
        /// end stays in place.
        /// </summary>
        private void Moving(IEnumerable<Shape> movedShapes, double dx, double dy)
        {
            if (movedShapes == null) throw new ArgumentNullException("movedShapes");
            if (side == JackSide.Input)
                offx = X + size - Parent.X;
            else
                offx = X - (Parent.X + Parent.Width);
            offy = Y - Parent.Y;
            var p = GetConnectionPoint();
            conns?.ForEach((ConnShape c) =>
            {
                if (!movedShapes.Contains(c))
                {
                    if (Parent.Root != c.Root)
                        c.JackUpdated(this, dx, dy);
                }
                else
                {
                    var j = c.srcJack == this ? c.dstJack : c.srcJack;
                    if (!movedShapes.Contains(j.Parent))
                        c.JackUpdated(this, dx, dy);
                }
            });
        }

        /// <summary>
        /// For each property, Policy.Font decides whether this jack takes part; when it does not,
        /// its children are skipped as well, and the jack itself is never added to the list here.
        /// </summary>
        override public void FillTextShapes(List<TextShape> list, FontProperties props)
        {
            switch (props)
            {
                case FontProperties.Foreground:
                    if (!Policy.Font.ForegroundShapes(this)) return;
                    Childs?.ForEach(c => c.FillTextShapes(list, props));
                    break;
                case FontProperties.Family:
                    if (!Policy.Font.FamilyShapes(this)) return;
                    Childs?.ForEach(c => c.FillTextShapes(list, props));
                    break;
                case FontProperties.Size:
                    if (!Policy.Font.SizeShapes(this)) return;
                    Childs?.ForEach(c => c.FillTextShapes(list, props));
                    break;
                case FontProperties.Style:
                    if (!Policy.Font.StyleShapes(this)) return;
                    Childs?.ForEach(c => c.FillTextShapes(list, props));
                    break;
            }
        }

        /// <summary>
        /// Inverse of the offsets set in Moving: for an input jack with size 10 and offx -2 on a
        /// parent whose left edge is 100, x = 100 - 10 - 2 = 88; for an output jack with offx 2 and
        /// a right edge of 150, x = 152.
        /// </summary>
        public Rect GetSizeFromParent(Rect bound)
        {
            var x = side == JackSide.Input ? bound.Left - size + offx : bound.Right + offx;
            var y = bound.Top + offy;
            return new Rect(x, y, size, size);
        }

        /// <summary>
        /// Rect.NullRect is rejected. Connectors get a zero shift so that they re-read the jack's
        /// new position.
        /// </summary>
        override protected internal void SizeFromParent(Rect bound)
        {
            if (bound == Rect.NullRect) throw new ArgumentNullException("bound");
            var r = GetSizeFromParent(bound);
            X = r.Left;
            Y = r.Top;
            Childs?.ForEach((shape) => shape.SizeFromParent(r));
            conns?.ForEach(c => c.JackUpdated(this, 0, 0));
        }

        override protected internal void SizeFromGroup(Rect bound, int id, _Point offset, Rect oldBound, _Point center, _Point org)
        {
            // Не имеет смысла, т.к. джек привязывается к родительскому блоку
        }

        /// <summary>
        /// Remainder of the jack's connecting edge against the grid step: output uses X, input uses
        /// X + SIZE. With step 8 and X 27, output gives 3 and input gives 37 % 8 = 5; Y 18 gives 2.
        /// C# % keeps the sign of the dividend, so negative coordinates give negative remainders.
        /// </summary>
        override public (double, double) GetSizePort(int id, int step)
        {
            double x;
            if (side != JackSide.Input)
            {
                x = X % step;
            }
            else
            {
                x = (X + SIZE) % step;
            }
            double y = Y % step;
            return (x, y);
        }
    }
}

/*
 * Provides a small non-selectable round marker, 4 units across, positioned through its centre
 * instead of its top-left corner. A second coordinate pair, tempx and tempy, is read and written
 * through TempCenter without touching X and Y. RestoreOnLoad puts the fixed size and
 * non-selectable flag back after loading, and Copy produces a detached clone with the same flags.
 */
using Drawio.Media;
using System.Collections.Generic;

namespace Drawio.Shapes
{
    public sealed class HubShape : Shape
    {
        const double Diameter = 4;
        const double Radius = Diameter / 2;

        public HubShape() : base() { }

        public HubShape(Page owner) : base(owner)
        {
            Width = Height = Diameter;
            Selectable = false;
        }

        /// <summary>
        /// X and Y hold the top-left corner, offset from the centre by the radius of 2; setting
        /// Center to (10,10) places X and Y at (8,8).
        /// </summary>
        public _Point Center
        {
            get { return new _Point(X + Radius, Y + Radius); }
            set
            {
                X = value.x - Radius;
                Y = value.y - Radius;
            }
        }

        /// <summary>
        /// A separate top-left pair that is used only through TempCenter, so it can hold a position
        /// apart from X and Y.
        /// </summary>
        public double tempx;
        public double tempy;

        public _Point TempCenter
        {
            get { return new _Point(tempx + Radius, tempy + Radius); }
            set
            {
                tempx = value.x - Radius;
                tempy = value.y - Radius;
            }
        }

        public ConnShape ConnOwner;
        public JackShape JackOwner;

        public bool DeleteAfterLoad;

        override internal void Apply(IShapeVisitor visitor, params object[] list) => visitor.Visit(this, list);
        override internal object CreateUIElement(IElementFactory factory) => factory.CreateUIElement(this);

        /// <summary>
        /// Whatever size and selectability were loaded, the hub ends up 4 by 4 and not selectable.
        /// </summary>
        internal override void RestoreOnLoad(Page page, List<Shape> addedList)
        {
            base.RestoreOnLoad(page, addedList);
            Selectable = false;
            Width = Diameter;
            Height = Diameter;
        }

        /// <summary>
        /// The clone takes geometry, style and Data but no angle or pin fields, and ConnOwner,
        /// JackOwner and the temp coordinates stay at their defaults.
        /// </summary>
        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
        {
            var copy = new HubShape()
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
                Selectable = false
            };
            ClonedShape = copy;
            frag.deepList.Add(ClonedShape);
            frag.pastList.Add(ClonedShape);
            Childs?.ForEach(c => ClonedShape.AddChild(c.Copy(frag, selected)));
            return ClonedShape;
        }
    }
}

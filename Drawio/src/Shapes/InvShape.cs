/*
 * Provides a point shape that is not selectable and is 6 units across, positioned through its
 * centre; Radius is public so other code can convert between the centre and the corner. Copy
 * produces a detached clone with the same flags and copies its children recursively.
 */
using Drawio.Media;
using System.Collections.Generic;

namespace Drawio.Shapes
{
    // Невидимая точка жесткой привязки в рамке

    public sealed class InvShape : Shape
    {
        const double Diameter = 6;
        public const double Radius = Diameter / 2;

        public InvShape() : base() { }

        public InvShape(Page owner) : base(owner)
        {
            Width = Height = Diameter;
            Selectable = false;
        }

        /// <summary>
        /// The corner sits 3 units up and left of the centre; setting Center to (20,30) places X
        /// and Y at (17,27).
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
        /// The clone keeps geometry, style and Data but no angle or pins, and Selectable is set
        /// false again.
        /// </summary>
        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
        {
            var copy = new InvShape()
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

        override internal void Apply(IShapeVisitor visitor, params object[] list) => visitor.Visit(this, list);
        override internal object CreateUIElement(IElementFactory factory) => factory.CreateUIElement(this);
    }
}

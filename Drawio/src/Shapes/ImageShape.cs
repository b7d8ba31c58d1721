/*
 * Provides an image shape with no state of its own: dispatch selects the ImageShape overloads, and
 * Copy clones the geometry, style, angle and pins into a detached copy, adds it to the fragment
 * lists and copies its children recursively.
 */
using Drawio.Media;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
    [DataContract]
    public sealed class ImageShape : Shape
    {
        override internal void Apply(IShapeVisitor visitor, params object[] list) => visitor.Visit(this, list);
        override internal object CreateUIElement(IElementFactory factory) => factory.CreateUIElement(this);

        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
        {
            ClonedShape = new ImageShape
            {
                X = X,
                Y = Y,
                Width = Width,
                Height = Height,
                Pen = Pen.Clone(),
                Fill = Fill.Clone(),
                Owner = null,
                OriginalShape = this,
                SavedIndex = Owner == null ? SavedIndex : _index,
                Data = Data,
                Angle = Angle,
                PinHeadX = PinHeadX,
                PinHeadY = PinHeadY,
                PinX = PinX,
                PinY = PinY
            };
            frag.deepList.Add(ClonedShape);
            frag.pastList.Add(ClonedShape);

            Childs?.ForEach(c => ClonedShape.AddChild(c.Copy(frag, selected)));
            return ClonedShape;
        }
    }
}

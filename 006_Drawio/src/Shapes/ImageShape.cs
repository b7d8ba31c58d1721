using Drawio.Media;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
    [DataContract]
    public sealed class ImageShape : Shape
    {
        override internal void Apply(IShapeVisitor visitor, params object[] list) => visitor.Visit(this, list);
        override internal object CreateUIElement(IElementFactory factory) => factory.CreateUIElement(this);
    }
}

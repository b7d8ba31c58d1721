/*
 * Defines an ellipse shape described by its bounding box, pen and fill. The full constructor sets
 * that box, marks the shape selectable and then initialises its pins. Copy builds an unowned clone
 * with the same geometry, pins, angle and data, using new pen and fill objects. It adds the clone
 * to the fragment's deep and paste lists and copies each child into it.
 */
using System.Collections.Generic;
using Drawio.Media;
using Drawio.Shapes;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
	[DataContract]
	public sealed class ElliShape : Shape
	{
		public ElliShape() { }

		public ElliShape(Page owner, double x, double y, double width, double height, Pen pen, Fill fill) : base(owner)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
			Pen = pen;
			Fill = fill;
			Selectable = true;
			InitPins();
		}

		internal override void Apply(IShapeVisitor visitor, params object[] list)
		{
			visitor.Visit(this, list);
		}

		internal override object CreateUIElement(IElementFactory factory)
		{
			return factory.CreateUIElement(this);
		}

		public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
		{
			ClonedShape = new ElliShape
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

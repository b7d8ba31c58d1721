/*
 * Defines an arc shape that stores two endpoint coordinates and three flags (large arc, filled,
 * closed) on top of the base geometry. Copy builds an unowned clone that duplicates the pen, fill
 * and both endpoints. It then registers the clone in the fragment's deep and paste lists and
 * copies each child into it recursively.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
	public sealed class ArcShape : Shape
	{
		[DataMember] public _Point BeginPoint;
		[DataMember] public _Point EndPoint;
		[DataMember] public bool IsLargeArc, IsFilled, IsClosed;

		public ArcShape() { }
		public ArcShape(Page owner) : base(owner) { }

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
			ClonedShape = new ArcShape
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
				PinY = PinY,
				BeginPoint = new _Point(BeginPoint),
				EndPoint = new _Point(EndPoint),
				IsLargeArc = IsLargeArc,
				IsFilled = IsFilled,
				IsClosed = IsClosed
			};
			frag.deepList.Add(ClonedShape);
			frag.pastList.Add(ClonedShape);

			Childs?.ForEach(c => ClonedShape.AddChild(c.Copy(frag, selected)));
			return ClonedShape;
		}
	}
}

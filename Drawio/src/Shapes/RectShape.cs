/*
 * A rectangle has corner radii RadiusX and RadiusY. The loading constructor sets the geometry,
 * pen, fill and radii, marks the shape selectable and initialises its pins. Copy duplicates all of
 * these into a new unowned shape, registers it in the fragment's lists, then copies the children
 * into it.
 */
using Drawio.Media;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Drawio.Shapes
{
	/// <summary>
	/// Прямоугольник. В данный момент можно задать скругления углов.
	/// </summary>
	[DataContract]
	public sealed class RectShape : Shape
	{
		[DataMember]
		public double RadiusX;

		[DataMember]
		public double RadiusY;
		
		public RectShape() { }

		/// <summary>
		/// Конструктор для загрузки
		/// </summary>
		public RectShape(Page owner, double x, double y, double width, double height, Pen pen, Fill fill,
			double radiusX = 0, double radiusY = 0) : base(owner)
		{
			this.X = x;
			this.Y = y;
			Width = width;
			Height = height;
			this.Pen = pen;
			this.Fill = fill;
			this.RadiusX = radiusX;
			this.RadiusY = radiusY;			
			Selectable = true;
			// The pins are initialised last, after position and size are set.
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
			// Pen and Fill are cloned, so styling the copy leaves the original alone; rotation,
			// pin offsets and radii are copied too.
			ClonedShape = new RectShape()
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
				Data = Data,
				Angle = Angle,
				PinHeadX = PinHeadX,
				PinHeadY = PinHeadY,
				PinX = PinX,
				PinY = PinY,
				RadiusX = this.RadiusX,
				RadiusY = this.RadiusY
			};
			// The clone is registered in both fragment lists before its children, so a parent
			// comes ahead of its children.
			frag.deepList.Add(ClonedShape);
			frag.pastList.Add(ClonedShape);
			Childs?.ForEach(c =>
			{
				var childClone = c.Copy(frag, selected);

				ClonedShape.AddChild(childClone);
			});
			return ClonedShape;
		}
	}
}

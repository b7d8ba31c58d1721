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

		/// <summary>
		/// Dispatches to the visitor overload for ArcShape, passing list through unchanged.
		/// </summary>
		internal override void Apply(IShapeVisitor visitor, params object[] list)
		{
			visitor.Visit(this, list);
		}
		internal override object CreateUIElement(IElementFactory factory)
		{
			return factory.CreateUIElement(this);
		}
	}
}

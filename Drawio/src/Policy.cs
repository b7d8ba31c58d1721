/*
 * Global, replaceable policy hooks that decide which shapes may be rotated or have their pen, font
 * or fill changed. The defaults allow every change except on these exclusions. Rotation is refused
 * when a shape's Contains check reports a JackShape. Jacks are excluded from all font edits. Pen
 * colour, style and thickness are refused for connectors, hubs, jacks, jump sources, jump
 * destinations and text shapes. Assigning another implementation to Policy.Pen, Font or Shape
 * changes these decisions for all callers.
 */
using Drawio.Media;
using System;
using System.Linq;

namespace Drawio
{
	public static class Policy
	{
		public static IPenPolicy Pen { get; set; } = new PenPolycyDefault();
		public static IFontPolicy Font { get; set; } = new FontPolicyDefault();
		public static IShapePolicy Shape { get; set; } = new ShapePolicyDefault();
	}

	public class ShapePolicyDefault : IShapePolicy
	{
		public bool IsScaleGroupInGroup => true;
		/// <summary>
		/// Fill colour and pen colour, thickness and style are allowed for every shape.
		/// </summary>
		public bool CanChangeFillColor(Shape s)
		{
			return true;
		}
		public bool CanChangePenColor(Shape s)
		{
			return true;
		}
		public bool CanChangePenThickness(Shape s)
		{
			return true;
		}
		public bool CanChangePenStyle(Shape s)
		{
			return true;
		}
		public bool RoateShapes(Shape s)
		{
			if(s.Contains(typeof(Shapes.JackShape)))
				return false;
			return true;
		}
	}
	public class FontPolicyDefault : IFontPolicy
	{
		public bool FamilyShapes(Shape s)
		{
			if(s is Shapes.JackShape)
				return false;

			return true;
		}

		public bool ForegroundShapes(Shape s)
		{
			if(s is Shapes.JackShape)
				return false;

			return true;
		}

		public bool SizeShapes(Shape s)
		{
			if(s is Shapes.JackShape)
				return false;

			return true;
		}

		public bool StyleShapes(Shape s)
		{
			if(s is Shapes.JackShape)
				return false;

			return true;
		}
	}
	public class PenPolycyDefault : IPenPolicy
	{
		public bool ColoredShapes(Shape s)
		{
			if(
				s is Shapes.ConnShape ||
				s is Shapes.HubShape ||
				s is Shapes.JackShape ||
				s is Shapes.JumpSrcShape ||
				s is Shapes.JumpDstShape ||
				s is Shapes.TextShape
			)
				return false;

			return true;
		}

		public bool StyledShapes(Shape s)
		{
			if(
				s is Shapes.ConnShape ||
				s is Shapes.HubShape ||
				s is Shapes.JackShape ||
				s is Shapes.JumpSrcShape ||
				s is Shapes.JumpDstShape ||
				s is Shapes.TextShape
			)
				return false;

			return true;
		}

		public bool ThicknessedShapes(Shape s)
		{
			if(
				s is Shapes.ConnShape ||
				s is Shapes.HubShape ||
				s is Shapes.JackShape ||
				s is Shapes.JumpSrcShape ||
				s is Shapes.JumpDstShape ||
				s is Shapes.TextShape
			)
				return false;

			return true;
		}
	}
}

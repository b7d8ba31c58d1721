/*
 * Yes-or-no checks, asked per shape, that decide which pen, font and shape properties may be
 * changed, plus one global IsScaleGroupInGroup switch.
 */
namespace Drawio
{
	public interface IPenPolicy
	{
		bool ColoredShapes(Shape s);

		bool StyledShapes(Shape s);

		bool ThicknessedShapes(Shape s);
	}

	public interface IFontPolicy
	{
		bool ForegroundShapes(Shape s);

		bool FamilyShapes(Shape s);

		bool SizeShapes(Shape s);

		bool StyleShapes(Shape s);
	}

	public interface IShapePolicy
	{
		bool IsScaleGroupInGroup { get; }
		bool RoateShapes(Shape s);

		bool CanChangeFillColor(Shape s);

		bool CanChangePenColor(Shape s);

		bool CanChangePenThickness(Shape s);

		bool CanChangePenStyle(Shape s);
	}
}

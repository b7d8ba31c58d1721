/*
 * Callbacks that compute a shape's bounds or center, or measure text.
 */
namespace Drawio {
	public delegate Rect ActialBoundPosition(Shape shape);

	public delegate _Point ActialCenterPosition(Shape shape);

	public delegate Rect TextMeter(string text, Media.Font font);
}

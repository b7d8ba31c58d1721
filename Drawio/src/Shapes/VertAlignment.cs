/*
 * Four vertical placements; Top is zero, so it is the default.
 */
namespace Drawio.Shapes
{
    public enum VertAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }
}

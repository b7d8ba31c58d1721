/*
 * Four horizontal placements; Left is zero, so it is the default.
 */
namespace Drawio.Shapes
{
    public enum HorzAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }
}

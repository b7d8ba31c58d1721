/*
 * Four text alignments; Left is zero, so it is the default.
 */
namespace Drawio.Shapes
{
    public enum TextAlignment
    {
        Left,
        Right,
        Center,
        Justify
    }
}

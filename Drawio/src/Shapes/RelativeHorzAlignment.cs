/*
 * None, plus In and Out positions at left and right, with Center between.
 */
namespace Drawio.Shapes
{
    public enum RelativeHorzAlignment
    {
        None,
        LeftOut,
        LeftIn,
        Center,
        RightIn,
        RightOut
    }
}

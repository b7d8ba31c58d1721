/*
 * None, plus In and Out positions at top and bottom, with Center between.
 */
namespace Drawio.Shapes
{
    public enum RelativeVertAlignment
    {
        None,
        TopOut,
        TopIn,
        Center,
        BottomIn,
        BottomOut
    }
}

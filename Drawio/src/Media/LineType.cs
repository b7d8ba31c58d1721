/*
 * Names four line patterns; Solid is zero, so it is the default.
 */
namespace Drawio.Media
{
    public enum LineType
    {
        Solid,
        Dash5x5,
        Dash3x3,
        DashDot
    }
}

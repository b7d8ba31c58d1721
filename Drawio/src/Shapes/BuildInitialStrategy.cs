/*
 * Two build choices; Middle is zero, so it is the default.
 */
namespace Drawio.Shapes
{
    public enum BuildInitialStrategy
    {
        Middle,
        Remote
    }
}

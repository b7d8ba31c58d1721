/*
 * Five jack sides; None is zero, so an unset value reads None.
 */
namespace Drawio.Shapes
{
    public enum JackSide
    {
        None,
        Input,
        Top,
        Output,
        Bottom
    }
}

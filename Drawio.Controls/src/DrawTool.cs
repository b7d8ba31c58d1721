/*
 * Declares enumerations for tools, drawing states, marker actions and styles, edit modes and grid
 * styles; they hold no logic.
 */
using Drawio.Shapes;
using Drawio.Stencils;

namespace Drawio
{
    /// <summary>
    /// None is the first member, so a default DrawTool value equals None.
    /// </summary>
    public enum DrawTool
    {
        None,
        Select,
        Connect,
        Rectangle,
        Ellipse,
        Line,
        Text,
        Group,
        Hub,
        Jack,
        Grid,
        JumpSrc,
        JumpDst,
    }

    public enum DrawState 
    {
        None,
        Start,
        Resume,
        Stop,
    }

    public enum MarkerAction
    {
        None,
        Size,
        Modify,
        PinCenter,
        PinHead,
    }

    /// <summary>
    /// MarkerStyle has no None member, so its default is Circle.
    /// </summary>
    public enum MarkerStyle
    {
        Circle,
        Rect,
        Rhomb
    }

    public enum EditMode 
    {
        None,
        Build, 
        Draw, 
        Move, 
        Size, 
        Rotate
    }

    public enum GridStyle
    {
        Line,
        Dot,
    }
}

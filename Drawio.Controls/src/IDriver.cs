/*
 * Interface that takes pointer coordinates as separate down, move and up calls, and adds stencils
 * or jump destinations at given positions.
 */
using Drawio.Shapes;
using Drawio.Stencils;
using System.Windows;
using System.Windows.Controls;

namespace Drawio
{
    public interface IDriver
    {
        TextMeter GetTextSize { get; }

        void MouseDown(double x, double y);
        void MouseMove(double x, double y);
        void MouseUp(double x, double y);
        void AddStencil(Stencil stencil, _Point topLeft);
        JumpDstShape AddJumpDestination(double x, double y, JumpSrcShape src);
        void PrepareDebug();
    }
}

/*
 * Base for the jump tools. The preview polygon that a subclass creates is added to the canvas on
 * the first cursor move after Activate and removed on Deactivate, and fly records whether it is
 * currently shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace Drawio.Tools
{
    internal abstract class JumpTool : Tool
    {
        protected Polygon charact;
        protected bool fly;
        private bool first;

        public JumpTool(Driver driver) : base(driver)
        { }

        public override void Activate()
        {
            first = true;
        }

        public override void Deactivate()
        {
            // Nothing was added if the cursor never passed over the canvas since Activate.
            if (first) return;

            if (fly)
            {
                fly = false;
                canvas.Children.Remove(charact);
            }
        }

        public override void CursorOver(double x, double y)
        {
            editor.Arrange(ref x);
            editor.ArrangeMiddle(ref y);

            if (first)
            {
                first = false;
                fly = true;
                canvas.Children.Add(charact);
            }

            // The preview's top-left corner is the snapped point minus JumpWidth and JumpHeight.
            // With both set to 10 and the cursor at (100, 40), it lands at (90, 30).
            Canvas.SetLeft(charact, x - editor.drawing.JumpWidth);
            Canvas.SetTop(charact, y - editor.drawing.JumpHeight);
        }

        /// <summary>
        /// This is empty, so jump shapes are not resized through this tool.
        /// </summary>
        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y) { }
    }
}

/*
 * Places jump-destination shapes. The constructor builds a green polygon preview from the
 * drawing's JumpDstPonts, which JumpTool adds to the canvas and keeps under the cursor. Move
 * shifts a placed shape together with its children.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools
{
    internal sealed class JumpDstTool : JumpTool
    {
        public override Type ShapeType
        {
            get { return typeof(JumpDstShape); }
        }

        public override DrawTool DrawTool
        {
            get { return DrawTool.JumpDst; }
        }

        public JumpDstTool(Driver driver) : base(driver)
        {
            // The preview copies each point of JumpDstPonts in order, so its outline is the one
            // the drawing defines for jump destinations.
            charact = new Polygon();
            foreach (var pt in editor.drawing.JumpDstPonts)
            {
                charact.Points.Add(new Point(pt.x, pt.y));
            }

            charact.Stroke = Brushes.Black;
            charact.Fill = Brushes.LimeGreen;
        }

        public override Cursor Cursor
        {
            get { return Resource.crJumpDst; }
        }

        public override void Draw(DrawState state, double x, double y)
        {
            // This is the same snapping pair JumpTool.CursorOver uses to place the preview:
            // Arrange for x and ArrangeMiddle for y.
            editor.Arrange(ref x);
            editor.ArrangeMiddle(ref y);
            if (fly) { }
        }

        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy)
        {
            switch (state)
            {
                // Starting a move is left to Tool.Move.
                case DrawState.Start:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    break;
                // Each child is moved through its own tool first, and then the shape's render and
                // marker follow by the same dx, dy.
                case DrawState.Resume:
                    shape.Childs?.ForEach(c => driver.ToolFor(c).MoveFromParent(state, c, dx, dy));
                    render.Move(shape, dx, dy);
                    marker.Move(shape, dx, dy);
                    break;
                case DrawState.Stop:
                    break;
            }
        }
    }
}

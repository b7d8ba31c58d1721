/*
 * Places jump-source shapes. Its preview is a green polygon built from the drawing's JumpSrcPonts,
 * which JumpTool shows and positions under the cursor. Move shifts a placed shape and its children
 * by the same offset.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools
{
    internal sealed class JumpSrcTool : JumpTool
    {
        public override Type ShapeType
        {
            get { return typeof(JumpSrcShape); }
        }

        public override DrawTool DrawTool
        {
            get { return DrawTool.JumpSrc; }
        }

        public JumpSrcTool(Driver driver) : base(driver)
        {
            // The preview takes every point of JumpSrcPonts in order, so it has the outline the
            // drawing gives jump sources.
            charact = new Polygon();
            foreach (var pt in editor.drawing.JumpSrcPonts)
            {
                charact.Points.Add(new Point(pt.x, pt.y));
            }

            charact.Stroke = Brushes.Black;
            charact.Fill = Brushes.LimeGreen;
        }

        public override Cursor Cursor
        {
            get { return Resource.crJumpSrc; }
        }

        public override void Draw(DrawState state, double x, double y)
        {
            // This uses the same snapping pair as JumpTool.CursorOver: Arrange for x and
            // ArrangeMiddle for y.
            editor.Arrange(ref x);
            editor.ArrangeMiddle(ref y);
            if (fly)
            {}
        }

        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy)
        {
            switch (state)
            {
                // The first step of a move is handled by Tool.Move.
                case DrawState.Start:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    break;
                // Children move first through the tools that own them, and then the render and
                // marker of this shape follow by dx, dy.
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

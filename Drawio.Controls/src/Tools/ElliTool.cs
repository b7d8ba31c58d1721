/*
 * Draws ellipses by dragging. Both coordinates are first snapped through editor.Arrange, and a
 * preview ellipse follows the normalized rectangle between the press point and the current point,
 * with the Shift state passed to Rect.Normalize. On release the preview is removed and the editor
 * creates the ellipse. A box smaller than one grid step in either direction is treated as a click
 * that marks the shape under the cursor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools {
    internal sealed class ElliTool : Tool {
        double startX, startY;
        Ellipse charact;

        public ElliTool(Driver driver) : base(driver) {
            charact = new Ellipse {Stroke = Brushes.Black};
        }

        public override Cursor Cursor    => Resource.crEllipse;
        public override Type   ShapeType => typeof(ElliShape);
        public override DrawTool DrawTool => DrawTool.Ellipse;

        public override void Draw(DrawState state, double x, double y) {
            editor.Arrange(ref x);
            editor.Arrange(ref y);

            switch (state) {
                case DrawState.Start:
                    startX = x;
                    startY = y;
                    Canvas.SetLeft(charact, x);
                    Canvas.SetTop(charact,  y);
                    charact.Width = 0;
                    charact.Height = 0;

                    canvas.Children.Add(charact);
                    break;

                case DrawState.Resume:
                    Rect r = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                    Canvas.SetLeft(charact, r.X);
                    Canvas.SetTop(charact,  r.Y);
                    // The preview is widened by Arranged, while the bound used at Stop is not.
                    charact.Width  = r.Width  + Arranged;
                    charact.Height = r.Height + Arranged;
                    break;

                case DrawState.Stop:
                    canvas.Children.Remove(charact);
                    Rect bound = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                    // With GridStep 10, a drag 8 wide and 40 tall creates nothing and only marks
                    // the shape under the cursor.
                    if (bound.Width < driver.editor.GridStep || bound.Height < driver.editor.GridStep) {
                        MarkShapeUnderCursor(x, y);
                        break;
                    }

                    driver.editor.DrawEllipse(bound.X, bound.Y, bound.Width, bound.Height, true);
                    break;
            }
        }
    }
}

/*
 * Draws rectangles by dragging. A Rectangle preview follows the snapped cursor while the status
 * text shows the start point and size. On release, a large enough area is passed to the editor as
 * a new rectangle, and a smaller one is treated as a click.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools
{
    internal sealed class RectTool : Tool
    {
        /// <summary>
        /// The snapped press point, which is the fixed corner of the drag.
        /// </summary>
        private double startX;
        private double startY;
        private Rectangle charact;

        public RectTool(Driver driver) : base(driver)
        {
            charact = new Rectangle()
            {
                Stroke = Brushes.Black
            };
        }

        public override Cursor Cursor
        {
            get { return Resource.crRectangle; }
        }

        public override Type ShapeType
        {
            get { return typeof(RectShape); }
        }

        public override DrawTool DrawTool
        {
            get { return DrawTool.Rectangle; }
        }

        public override void Draw(DrawState state, double x, double y)
        {
            editor.Arrange(ref x);
            editor.Arrange(ref y);

            if (state == DrawState.Start)
            {
                startX = x;
                startY = y;
                Canvas.SetLeft(charact, x);
                Canvas.SetTop(charact, y);
                charact.Width = 0;
                charact.Height = 0;
                canvas.Children.Add(charact);

                // Coordinates in the status text are cut to int, so 12.9 shows as 12.
                driver.RaiseOnCursorPos("Begin: " + (int) startX + "," + (int) startY);
            }
            else if (state == DrawState.Resume)
            {
                var rect = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                Canvas.SetLeft(charact, rect.X);
                Canvas.SetTop(charact, rect.Y);
                // Arranged is added to the preview's width and height only; Stop uses the
                // normalized rectangle without it.
                charact.Width = rect.Width + Arranged;
                charact.Height = rect.Height + Arranged;

                driver.RaiseOnCursorPos("Begin: " + (int) startX + "," + (int) startY + ";" +
                                        " Size: " + (int) rect.Width + "x" + (int) rect.Height);
            }

            else if (state == DrawState.Stop)
            {
                canvas.Children.Remove(charact);
                var rect = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                // A drag counts as a click if either side is below the grid step. With grid step
                // 10, a 40 by 6 area marks the shape under the cursor instead of drawing a
                // rectangle. Stop uses the snapped release point, because Arrange runs before the
                // state check.
                if ((rect.Width < driver.editor.GridStep) || (rect.Height < driver.editor.GridStep))
                    MarkShapeUnderCursor(x, y);
                else
                    driver.editor.DrawRectangle(rect.X, rect.Y, rect.Width, rect.Height, true);

                // Clears the status text set during the drag.
                driver.RaiseOnCursorPos("");
            }
        }
    }
}

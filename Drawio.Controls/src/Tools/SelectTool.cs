/*
 * Handles selection. On mouse press, GetMode decides whether a click selects a shape and starts
 * moving it, only changes the selection, or starts a rubber-band drag. Draw then shows the band
 * and selects the shapes inside it on release. CursorOver switches to a move cursor over
 * selectable shapes and reports the pointer position. This tool itself does no moving or sizing.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Shapes;

namespace Drawio.Tools
{
    internal sealed class SelectTool : Tool
    {
        private double startX;
        private double startY;
        private Rectangle charact;

        public SelectTool(Driver driver) : base(driver)
        {
            charact = new Rectangle
            {
                Stroke = Brushes.Black
            };
        }

        public override Cursor Cursor
        {
            get { return Resource.crSelect; }
        }

        public override Type ShapeType
        {
            // Null, because this tool creates no shape.
            get { return null; }
        }

        public override DrawTool DrawTool
        {
            get { return DrawTool.Select; }
        }

        public override EditMode GetMode(double x, double y)
        {
            // When nothing is hit, a rubber-band selection starts through Draw.
            var root = render.GetShapeFromPoint(x, y);
            if (root == null)
                return EditMode.Draw;

            // Decisions are made on the topmost ancestor of the hit shape, so clicking a part acts
            // on the whole.
            root = root.Root;
            if (root is ConnShape)
            {
                // With Ctrl, the connection goes to SelectUpdate. Otherwise a JackShape under the
                // point is selected in preference to the whole connection. Either way
                // EditMode.None is returned, so a connection is never moved from here.
                if (driver.IsCtrlKeyPressed)
                    editor.SelectUpdate(root);
                else
                {
                    var jack = render.GetShapeFromPoint(x, y, typeof(JackShape));
                    if (jack == null)
                        editor.SelectShape(root);
                    else
                        editor.SelectShape(jack);
                }

                return EditMode.None;
            }

            // Ctrl-clicking a selectable shape only updates the selection and returns None. A
            // plain click selects it and returns Move, and a root that is not selectable falls
            // back to a rubber-band Draw.
            if (root.Selectable)
            {
                if (driver.IsCtrlKeyPressed)
                {
                    editor.SelectUpdate(root);
                    return EditMode.None;
                }

                editor.SelectShape(root);
            }
            else
            {
                return EditMode.Draw;
            }

            return EditMode.Move;
        }

        public override void CursorOver(double x, double y)
        {
            var shape = render.GetShapeFromPoint(x, y);
            // Unlike GetMode, this tests the hit shape itself and not its Root.
            if ((shape != null) && shape.Selectable)
                canvas.Cursor = Resource.crReadyMove;
            else
                canvas.Cursor = Cursor;
            // Coordinates are cut to int toward zero, so -3.7 shows as -3.
            driver.RaiseOnCursorPos($"X: {(int) x}, Y: {(int) y}");
        }

        public override void Draw(DrawState state, double x, double y)
        {
            // There is no snapping here, unlike the drawing tools, so the band follows the raw
            // pointer.
            if (state == DrawState.Start)
            {
                startX = x;
                startY = y;
                Canvas.SetLeft(charact, x);
                Canvas.SetTop(charact, y);
                charact.Width = 0;
                charact.Height = 0;
                canvas.Children.Add(charact);
                driver.RaiseOnCursorPos("Begin: " + (int) startX + "," + (int) startY);
            }
            else if (state == DrawState.Resume)
            {
                var rect = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                Canvas.SetLeft(charact, rect.X);
                Canvas.SetTop(charact, rect.Y);
                charact.Width = rect.Width + Arranged;
                charact.Height = rect.Height + Arranged;
                // The reported size includes Arranged, because it reads the preview's own width
                // and height rather than the normalized rectangle's.
                driver.RaiseOnCursorPos("Begin: " + (int) startX + "," + (int) startY + ";" +
                                        " Size: " + (int) charact.Width + "x" + (int) charact.Height);
            }
            else if (state == DrawState.Stop)
            {
                canvas.Children.Remove(charact);
                var rect = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                // A band narrower or shorter than one grid step is taken as a click on the shape
                // under the cursor.
                if ((rect.Width < driver.editor.GridStep) || (rect.Height < driver.editor.GridStep))
                    MarkShapeUnderCursor(x, y);
                else
                    editor.SelectShapes(rect);
                driver.RaiseOnCursorPos("");
            }
        }

        /// <summary>
        /// Move and Size are empty, so dragging with this tool leaves shapes in place.
        /// </summary>
        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy)
        {
        }

        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y)
        {
        }
    }
}

/*
 * Connects a DrawingDebuger to the canvases. A DebugRender draws debug state on the draw canvas
 * and a DebugMarker shows selection on the mark canvas. The constructor subscribes to the
 * debugger's page, debug-shape and selected-shape events, which drive redraws and marks. Mouse
 * down selects the root of the shape under the pointer. Mouse move over a ConnShape asks the hint
 * driver for text and shows it in the popup. Close and page changes restore every shape that has
 * debug info and clear the marks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;


namespace Drawio
{
    public sealed class DebugDriver
    {
        private readonly DrawingDebuger _debuger;

        private readonly Canvas _gridCanvas;

        private readonly Canvas _drawCanvas;

        private readonly Canvas _markCanvas;

        private readonly DebugRender _render;

        private readonly DebugMarker marker;

        private Dispatcher dispatcher;

        private HintDriver hintDriver;

        private Popup tooltip;


        public DebugDriver(DrawingDebuger debuger, 
            Canvas gridCanvas,
            Canvas drawCanvas,
            Canvas markCanvas,
            Popup tooltip,
            HintDriver hintDriver,
            Dispatcher dispatcher)
        {
            // The debugger and all three canvases must be non-null. The tooltip, hint driver and
            // dispatcher are stored unchecked, and every use of hintDriver goes through ?.
            _debuger = debuger ?? throw new ArgumentNullException("debuger");
            _gridCanvas = gridCanvas ?? throw new ArgumentNullException("gridCanvas");
            _drawCanvas = drawCanvas ?? throw new ArgumentNullException("drawCanvas");
            _markCanvas = markCanvas ?? throw new ArgumentNullException("markCanvas");
            this.tooltip = tooltip;
            this.hintDriver = hintDriver;
            this.dispatcher = dispatcher;

            // The marker draws its selection visuals on the mark canvas, which is separate from
            // the draw canvas used by the renderer.
            marker = new DebugMarker(markCanvas);

            // From here on, debugger events drive this class: a page switch clears rendering and
            // marks, a debug-shape change redraws, and a selection change moves the mark.
            debuger.OnActivePageChanging += new EventHandler<Page>(OnActivePageChanging);
            debuger.OnActivePageChanged += new EventHandler<Page>(OnActivePageChanged);
            debuger.OnDebugShapeChanged += new EventHandler<Shape>(OnDebugShapeChanged);
            debuger.OnSelectedShapeChanged += new EventHandler<Shape>(OnSelectedShapeChanged);

            _render = new DebugRender(_drawCanvas);
        }

        public DebugRender Render {get{
                return _render;
            }
        }

        /// <summary>
        /// Teardown stops hints, restores every shape carrying DebugInfo on every page of the
        /// drawing, then removes all selection marks.
        /// </summary>
        public void Close()
        {
            hintDriver?.Close();

            foreach (var page in _debuger.Drawing.Pages)
            {
                ClearRender(page);
            }

            marker.UnselectAll();
        }

        public void CloseHint()
        {
            hintDriver?.Unsubscribe();
            // The popup is closed only if it is open.
            if (tooltip.IsOpen)
                tooltip.IsOpen = false;
        }

        public bool KeyDown(object sender, KeyEventArgs e)
        {
            // Always reports false.
            return false;
        }

        public void MouseDown(double x, double y)
        {
            // Hit-testing goes through the renderer, so only shapes it knows about can be picked.
            var shape = _render.GetShapeFromPoint(x, y);
            
            if (shape == null)
            {
                marker.UnselectAll();

                _debuger.SelectedShape = null;

                return;
            }

            // Selection is promoted to the root, so clicking a child picks its top-level shape. A
            // root that is not selectable leaves the previous selection in place.
            shape = shape.Root;
            if (shape.Selectable)
            {
                 _debuger.SelectedShape = shape;
            }           
        }

        public void MouseMove(double x, double y)
        {
            var shape = _render.GetShapeFromPoint(x, y);

            if (shape is Shapes.ConnShape conn)
            {
                // The popup follows the pointer, 16 units below it; for example, a pointer at
                // (100, 50) places it at (100, 66).
                tooltip.HorizontalOffset = x;
                tooltip.VerticalOffset = y + 16;

                // Invoke runs the update on the dispatcher's thread, which WPF elements require if
                // the hint callback arrives on another thread.
                hintDriver?.Subscribe(shape, (info =>
                {
                    dispatcher.Invoke(() =>
                    {
                        // Null or empty hint text hides the popup. Otherwise the text goes into a
                        // TextBlock that must sit inside a Border as the popup's child, or the
                        // casts yield null.
                        if (string.IsNullOrEmpty(info))
                        {
                            if (tooltip.IsOpen)
                                tooltip.IsOpen = false;
                        }
                        else
                        {
                            ((tooltip.Child as Border).Child as TextBlock).Text = info;
                            if (!tooltip.IsOpen)
                                tooltip.IsOpen = true;
                        }
                    });
                }));
               
            }
            else
            {
                // Leaving a connection, or hovering empty space, stops the hint subscription and
                // hides the popup.
                hintDriver?.Unsubscribe();
                if (tooltip.IsOpen)
                    tooltip.IsOpen = false;
            }
        }

        public void MouseUp(double x, double y)
        {
        }


        /// <summary>
        /// Only shapes that carry DebugInfo have anything to restore.
        /// </summary>
        private void ClearRender(Page page)
        {
            foreach (var shape in page.Shapes)
            {
                if (shape.DebugInfo != null)
                    _render.Restore(shape);
            }
        }

        private void OnActivePageChanged(object sender, Page e)
        {
           
        }

        private void OnActivePageChanging(object sender, Page e)
        {
            // Restores the shapes of the page passed with the event and drops marks before the
            // page switch completes.
            ClearRender(e);

            marker.UnselectAll();
        }

        private void OnDebugShapeChanged(object sender, Shape e)
        {
            // Redraws only the shape whose debug state changed.
            _render.Update(e);
        }

        private void OnSelectedShapeChanged(object sender, Shape e)
        {
            marker.Select(e);
        }
    }
}

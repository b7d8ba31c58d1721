/*
 * Connects a DrawingEditor to its on-screen view and to user input. The constructor registers the
 * tools, subscribes to the editor's change events and sizes the grid, drawing and marker canvases
 * to the active page. Each editor event handler re-renders the affected shapes through Render and
 * then updates the selection overlay through Marker; where an event carries Executed, false means
 * the step is being undone. Mouse input runs as a small state machine: MouseDown chooses an
 * EditMode and fills tmpTools, MouseMove continues that gesture, and MouseUp commits it to the
 * editor and resets the mode to None. Arrange snaps values to the grid step, and DrawBackground
 * repaints the page fill and grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Media;
using Drawio.Media;
using Drawio.Properties;
using Drawio.Shapes;
using Drawio.Stencils;
using Drawio.Tools;
using Color = System.Windows.Media.Color;
using Line = System.Windows.Shapes.Line;

namespace Drawio
{
    /// <summary>
    /// Holds the per-gesture state (mode, start point, offsets, tmpTools) shared by Keybrd and the
    /// three mouse methods, so those calls must arrive in down, move, up order for one gesture.
    /// </summary>
    public sealed class Driver : IDriver
    {
        // tools
        private readonly List<Tool> tools = new List<Tool>();
        /// <summary>
        /// Filled at MouseDown with one tool per selected shape, in the order editor.Selected
        /// enumerates them. MouseMove and MouseUp index it by that same position, so the selection
        /// must not change during a gesture.
        /// </summary>
        private readonly List<Tool> tmpTools = new List<Tool>();
        /// <summary>
        /// Returned by ToolFor when it is asked about a null shape.
        /// </summary>
        private readonly SelectTool selectTool;
        internal readonly ConnTool connTool;
        /// <summary>
        /// Starts as tools[0], the select tool, and is changed only through the DrawTool setter.
        /// </summary>
        private Tool currentTool;
        private bool gridVisible;
        private GridStyle gridStyle;
        /// <summary>
        /// Set by MouseDown, read by MouseMove and MouseUp, and set back to None at the end of
        /// MouseUp and when a tool's Finish ends the gesture.
        /// </summary>
        EditMode mode;
        internal readonly DrawingEditor editor;
        internal readonly Marker marker;
        internal readonly Render render;
        internal readonly Canvas gridCanvas;
        internal readonly Canvas drawCanvas;
        internal readonly Canvas markCanvas;

        public event EventHandler<string> OnCursorPos;
        /// <summary>
        /// Lets internal callers publish cursor-position text to subscribers of OnCursorPos.
        /// </summary>
        internal void RaiseOnCursorPos(string text) => this.OnCursorPos?.Invoke(this, text);

        /// <summary>
        /// moveDx and moveDy hold the snapped and border-checked offset, rawx and rawy the
        /// unsnapped one, and startX and startY the press point. They are shared by Keybrd and the
        /// mouse methods.
        /// </summary>
        internal double moveDx, moveDy,
                        startX, startY,
                        rawx, rawy;
        /// <summary>
        /// Each argument is required and is checked for null before anything else. The marker is
        /// created before the tools because the tools are built against this driver.
        /// </summary>
        public Driver(DrawingEditor editor, Render render, Canvas gridCanvas, Canvas drawCanvas, Canvas markCanvas)
        {
            this.editor = editor ?? throw new ArgumentNullException(nameof(editor));
            this.render = render ?? throw new ArgumentNullException(nameof(render));
            this.gridCanvas = gridCanvas ?? throw new ArgumentNullException(nameof(gridCanvas));
            this.drawCanvas = drawCanvas ?? throw new ArgumentNullException(nameof(drawCanvas));
            this.markCanvas = markCanvas ?? throw new ArgumentNullException(nameof(markCanvas));

            this.marker = new Marker(markCanvas, this);
            // The renderer shows the editor's active page before any event handler runs.
            this.render.Page = this.editor.ActivePage;

            // Order in this list matters: tools[0] becomes the initial tool, GetGroupTool reads
            // tools[4], and both the DrawTool setter and ToolFor take the first matching entry.
            tools.Add(selectTool = new SelectTool(this));
            tools.Add(connTool = new ConnTool(this));
            tools.Add(new RectTool(this));
            tools.Add(new ElliTool(this));
            tools.Add(new GroupTool(this));

            var tt = new TextTool(this);
            tools.Add(tt);
            tools.Add(new JackTool(this));
            tools.Add(new LineTool(this));

            tools.Add(new GridTool(this));

            tools.Add(new JumpSrcTool(this));
            tools.Add(new JumpDstTool(this));
            tools.Add(new HubTool(this));

            currentTool = tools[0];
            // The editor's active font is seeded from the text tool's default size and family.
            this.editor.SetActiveFont(tt.FontSize, tt.FontFamily.ToString());

            this.editor.OnPageAdded += OnPageAdded;
            this.editor.OnPageDeleted += OnPageDeleted;
            this.editor.OnPagePropertiesChanged += OnPagePropertiesChanged;

            this.editor.OnShapeAdded += OnShapeAdded;
            this.editor.OnPasted += OnPasted;
            this.editor.OnActivePageChanged += OnPageChanged;
            this.editor.OnSelected += OnSelected;
            this.editor.OnShapesMoved += OnShapesMoved;
            this.editor.OnShapesSized += OnShapesSized;

            this.editor.OnShapesDeleted += OnShapesDeleted;
            this.editor.OnShapesGrouped += OnShapesGrouped;
            this.editor.OnShapesUngrouped += OnShapesUngrouped;
            this.editor.OnTextModified += OnTextUpdated;
       
            this.editor.OnJackAdded += OnJackAdded;
            this.editor.OnJackDeleted += OnJackDeleted;

            this.editor.OnShapeModified += OnShapeUpdated;
            this.editor.OnConnResized += OnConnResized;
            this.editor.OnConnDeleted += OnConnDeleted;
            this.editor.OnInversionOn += OnInversionOn;
            this.editor.OnInversionOff += OnInversionOff;
            this.editor.OnShapeOrdered += OnShapeOrdered;
            this.editor.OnShapesAligned += OnShapesAligned;

            this.editor.OnPenChanged += OnPenChanged;
            this.editor.OnFontChanged += OnFontChanged;
            this.editor.OnFillChanged += OnFillChanged;
            this.editor.OnShapesRotated += OnShapesRotated;
            this.editor.OnShapeChanged += OnShapeChanged;

            // Sizes all canvases to the active page and draws the background. gridVisible is still
            // false here, so only the page rectangles are drawn, without grid lines.
            Resize(editor.ActivePage);
        }

        /// <summary>
        /// A page property change clears the selection and resizes the canvases, which also redraws
        /// the page fill and grid.
        /// </summary>
        private void OnPagePropertiesChanged(object sender, PageEventArgs e)
        {
            marker.UnselectAll();
            Resize(e.Page);
        }

        public Tool CurrentTool => currentTool;
        /// <summary>
        /// Relies on GroupTool sitting at index 4 of tools; after a reorder the cast yields null
        /// instead of throwing.
        /// </summary>
        public GroupTool GetGroupTool() => tools[4] as GroupTool;

        #region handers on editor

        /// <summary>
        /// Every shape in DeepList is re-rendered, but only SelList is selected again.
        /// </summary>
        private void OnShapesRotated(object sender, ShapesAngleEventArgs e)
        {
            e.DeepList.ForEach(s =>
            {
                render.Update(s);
            });
            marker.Select(e.SelList);
        }
        /// <summary>
        /// The keys of OldFills are the shapes whose fill changed; only their rendering is
        /// refreshed, and the selection is left unchanged.
        /// </summary>
        private void OnFillChanged(object sender, FillEventArgs e)
        {
            foreach (var item in e.OldFills)
            {
                Shape shape = item.Key;
                render.Update(shape);
            }
        }
        /// <summary>
        /// Every shape whose font changed is re-rendered, but selection markers are placed only on
        /// top-level shapes, those with neither a Group nor a Parent.
        /// </summary>
        private void OnFontChanged(object sender, FontEventArgs e)
        {
            foreach (var item in e.OldFonts)
            {
                Shape shape = item.Key;
                render.Update(shape);
                if (shape.Group == null && shape.Parent == null)
                    marker.Select(shape);
            }
        }
        private void OnPenChanged(object sender, PenEventArgs e)
        {
            foreach (var item in e.OldPens)
            {
                Shape shape = item.Key;
                render.Update(shape);
            }
        }
        /// <summary>
        /// Asks the renderer to reapply the z-order position of the reordered shape.
        /// </summary>
        private void OnShapeOrdered(object sender, ShapeEventArgs e)
        {
            render.OrderShape(e.Shape);
        }
        /// <summary>
        /// The selection is cleared first and rebuilt from e.Shapes at the end. With ByOne, the
        /// first aligned shape is passed as the primary one.
        /// </summary>
        private void OnShapesAligned(object sender, ShapesEventArgs e)
        {
            marker.UnselectAll();
            e.Deeps.ForEach(s =>
            {
                render.Update(s);
                // обновить коннекторы и инверсии
                if (s is JackShape j && j.conns != null)
                {
                    foreach (var conn in j.conns)
                    {
                        // A connector that is itself in Deeps is re-rendered by its own iteration,
                        // so it is skipped here.
                        if (!e.Deeps.Contains(conn))
                            render.Update(conn);
                        if (conn.inversion != null)
                            render.Update(conn.inversion);
                    }
                    // обновить хабы
                    if (j.conns != null && j.conns.Count > 0)
                        j.conns.ForEach(c => render.HubsUpdate(c.srcJack));
                }
            });
            marker.Select(e.Shapes, e.ByOne ? e.Shapes[0] : null);
        }

        /// <summary>
        /// Clears the selection markers before a debug run.
        /// </summary>
        public void PrepareDebug()
        {
            marker.UnselectAll();
        }

        private void OnInversionOn(object sender, ConnShape e)
        {
            render.InversionOn(e);
        }

        private void OnInversionOff(object sender, ConnShape e)
        {
            render.InversionOff(e);
        }

        /// <summary>
        /// Hub positions on the connector's source jack are recomputed before the connector, its
        /// children and the hubs are redrawn, so they are drawn at the new positions.
        /// </summary>
        private void OnConnResized(object sender, ConnShape e)
        {
            ShapeTools.SetHubsPositions(e.srcJack, false);
            render.Update(e);
            // обновить детей
            e.Childs?.ForEach(c => render.Update(c));
            // обновить хабы
            render.HubsUpdate(e.srcJack);
            marker.Select(e);
        }
        /// <summary>
        /// Only the hubs of the source jack are repositioned and redrawn here.
        /// </summary>
        private void OnConnDeleted(object sender, ConnShape e)
        {
            ShapeTools.SetHubsPositions(e.srcJack, false);
            render.HubsUpdate(e.srcJack);

        }
        /// <summary>
        /// Together with TryChangeFillColor and RestoreTryChangeFillColor, this forms a preview
        /// sequence on the renderer: store the current fills, show a trial color, then restore.
        /// Each step does nothing when nothing is selected.
        /// </summary>
        public void StoreTryChangeFillColor()
        {
            if (editor.selected.Count > 0)
                render.StoreTryChangeFillColor(editor.selected);
        }
        public void TryChangeFillColor(System.Windows.Media.Color color)
        {
            if (editor.selected.Count > 0)
                render.TryChangeFillColor(color, editor.selected);
        }
        public void RestoreTryChangeFillColor()
        {
            if (editor.selected.Count > 0)
                render.RestoreTryChangeFillColor(editor.selected);
        }

        /// <summary>
        /// These wrap the renderer's measuring methods as delegates, and each read of the property
        /// creates a new delegate.
        /// </summary>
        public TextMeter GetTextSize => new TextMeter(render.GetTextSize);
        public ActialCenterPosition GetActialCenterPosition => new ActialCenterPosition(render.GetActialCenterPosition);
        public ActialBoundPosition GetActialBoundPosition => new ActialBoundPosition(render.GetActialBoundPosition);
        #endregion

        /// <summary>
        /// Reads the keyboard modifiers at the moment of the call, not when the gesture began.
        /// </summary>
        internal bool IsShiftKeyPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        internal bool IsCtrlKeyPressed => Keyboard.Modifiers.HasFlag(ModifierKeys.Control);

        #region handlers on editor (fired by user-initiated commands)
        /// <summary>
        /// Re-renders the modified shape and selects it.
        /// </summary>
        private void OnShapeUpdated(object sender, ShapeEventArgs e)
        {
            render.Update(e.Shape);
            marker.Select(e.Shape);
        }
        /// <summary>
        /// Executed means the page was added, so the new page is shown with an empty selection. On
        /// undo, the previous page and the editor's current selection come back.
        /// </summary>
        private void OnPageAdded(object sender, PageEventArgs e)
        {
            if (e.Executed)
            {
                render.Page = e.Page;
                marker.UnselectAll();
            }
            else
            {
                render.Page = e.PrevPage;
                marker.Select(editor.Selected);
            }
        }
        /// <summary>
        /// This is the mirror of OnPageAdded: deleting shows PrevPage again, and undoing shows the
        /// restored page with nothing selected.
        /// </summary>
        private void OnPageDeleted(object sender, PageEventArgs e)
        {
            if (e.Executed)
            {
                render.Page = e.PrevPage;
                marker.Select(editor.Selected);
            }
            else
            {
                render.Page = e.Page;
                marker.UnselectAll();
            }
        }
        /// <summary>
        /// A text change inside a group re-renders the text but does not move the selection onto
        /// it.
        /// </summary>
        private void OnTextUpdated(object sender, TextEventArgs e)
        {
            render.Update(e.Shape);
            if (e.Shape.Group == null)
                marker.Select(e.Shape);
        }
        /// <summary>
        /// When ungrouping is done, the group shape leaves the renderer. On undo, it is inserted
        /// back at its index in the owner's shape list, which keeps its stacking order.
        /// </summary>
        private void OnShapesUngrouped(object sender, ShapeEventArgs e)
        {
            if (e.Executed)
            {
                render.Remove(e.Shape);
                marker.Select(editor.Selected);
            }
            else
            {
                var idx = e.Shape.Owner.Shapes.IndexOf(e.Shape);
                render.Insert(e.Shape, idx);
                marker.Select(e.Shape);
            }
        }
        /// <summary>
        /// This is the reverse of OnShapesGrouped, and both directions end with a full redraw of
        /// the renderer.
        /// </summary>
        private void OnShapesGrouped(object sender, ShapeEventArgs e)
        {
            if (e.Executed)
            {
                var idx = e.Shape.Owner.Shapes.IndexOf(e.Shape);
                render.Insert(e.Shape, idx);
                marker.Select(e.Shape);
            }
            else
            {
                render.Remove(e.Shape);
                marker.Select(e.PrevSelected);
            }
            render._FullRedraw();
        }

        /// <summary>
        /// A deleted connector whose source jack belongs to a jump destination triggers a re-render
        /// of the source jump's first child, the text shape. On undo, shapes are re-inserted one by
        /// one at their SavedIndex in DelList order, and the saved selection is restored.
        /// </summary>
        private void OnShapesDeleted(object sender, ShapesDeletedEventArgs e)
        {
            if (e.Executed)
            {
                e.DelList.ForEach(s => {
                    if (s is ConnShape cs1 && cs1.srcJack.Parent is JumpDstShape dst1)
                        render.Update(dst1.SrcJump.Childs[0] as TextShape);
                    render.Remove(s);
                });
                marker.UnselectAll();
            }
            else
            {
                e.DelList.ForEach(s => {
                    if (s is ConnShape cs1 && cs1.srcJack.Parent is JumpDstShape dst1)
                        render.Update(dst1.SrcJump.Childs[0] as TextShape);
                    render.Insert(s, s.SavedIndex);
                });
                marker.Select(e.SelList);
            }
        }
        #endregion
        /// <summary>
        /// Resizing a jack moves its connection points, so every connector attached to a resized
        /// jack is re-rendered as well.
        /// </summary>
        private void OnShapesSized(object sender, ShapesSizeEventArgs e)
        {
            e.DeepList.ForEach(s =>
            {
                render.Update(s);
                if (s is JackShape j && j.conns != null)
                    j.conns.ForEach(conn => render.Update(conn));
            });
            marker.Select(e.SelList);
        }
        /// <summary>
        /// Works like OnShapesAligned but keeps the selection in place: moved jacks refresh their
        /// connectors, the connectors' inversions and the hubs of each connector's source jack.
        /// </summary>
        private void OnShapesMoved(object sender, ShapesMoveEventArgs e)
        {
            e.DeepList.ForEach(s =>
            {
                render.Update(s);
                // обнвить соединения
                if (s is JackShape j && j.conns != null)
                {
                    foreach (var conn in j.conns)
                    {
                        // A connector that is itself in DeepList is updated by its own iteration,
                        // so it is skipped here.
                        if (!e.DeepList.Contains(conn))
                            render.Update(conn);
                        if (conn.inversion != null)
                            render.Update(conn.inversion);
                    }
                    // обновить хабы 
                    if (j.conns != null && j.conns.Count > 0)
                        j.conns.ForEach(c => render.HubsUpdate(c.srcJack));
                }
            });
            marker.Select(e.SelList);
        }
        /// <summary>
        /// With ByOne, the first selected shape, if there is one, is passed as the primary shape;
        /// otherwise none is.
        /// </summary>
        private void OnSelected(object sender, SelectEventArgs e)
        {
            marker.Select(e.Selected, e.ByOne ? (e.Selected.Any() ? e.Selected[0] : null) : null);
        }

        /// <summary>
        /// All three canvases take the page size so that grid, shapes and markers line up. A null
        /// page throws ArgumentNullException. The background is redrawn because its rectangles take
        /// their size from the grid canvas.
        /// </summary>
        private void Resize(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            gridCanvas.Width = drawCanvas.Width = markCanvas.Width = page.Width;
            gridCanvas.Height = drawCanvas.Height = markCanvas.Height = page.Height;
            DrawBackground();
        }

        /// <summary>
        /// On execute, a connector's hub is added before the connector, and children are added
        /// after their parent. Connectors from a jump destination and new jump destinations
        /// re-render the source jump's text child. Undo removes the same items.
        /// </summary>
        private void OnShapeAdded(object sender, ShapeEventArgs e)
        {
            if (e.Executed)
            {
                if (e.Shape is ConnShape cc)
                {
                    if (cc.srcJack.Parent is JumpDstShape dst1)
                        render.Update(dst1.SrcJump.Childs[0] as TextShape);
                    if (cc.Hub != null)
                        render.Add(cc.Hub);
                }
                else if (e.Shape is JumpDstShape dst)
                {
                    render.Update(dst.SrcJump.Childs[0] as TextShape);
                }
                render.Add(e.Shape);
                e.Shape.Childs?.ForEach(c => render.Add(c));

                marker.Select(e.Shape);
            }
            else
            {
                if (e.Shape is ConnShape cc)
                {
                    if (cc.srcJack.Parent is JumpDstShape dst1)
                        render.Update(dst1.SrcJump.Childs[0] as TextShape);
                    if (cc.Hub != null)
                        render.Remove(cc.Hub);
                }
                else if (e.Shape is JumpDstShape dst)
                {
                    render.Update(dst.SrcJump.Childs[0] as TextShape);
                }
                render.Remove(e.Shape);
                e.Shape.Childs?.ForEach(c => render.Remove(c));

                // On undo, a null or empty previous selection clears the markers; otherwise each
                // previously selected shape is passed to marker.Select in turn.
                if (e.PrevSelected != null)
                    if (e.PrevSelected.Count == 0)
                        marker.UnselectAll();
                    else
                        e.PrevSelected.ForEach(s => marker.Select(s));
                else
                    marker.UnselectAll();
            }
        }
        /// <summary>
        /// Executing a paste adds every pasted shape but selects only selList; undoing it removes
        /// them and restores the earlier selection.
        /// </summary>
        private void OnPasted(object sender, PasteEventArgs e)
        {
            if (e.Executed)
            {
                e.Fragment.pastList.ForEach(s => render.Add(s));
                marker.Select(e.Fragment.selList);
            }
            else
            {
                e.Fragment.pastList.ForEach(s => render.Remove(s));
                marker.Select(e.PrevSelected);
            }
        }
        /// <summary>
        /// On undo, the markers are cleared only when the removed jack was the single selected
        /// shape. Both directions end with a full redraw.
        /// </summary>
        private void OnJackAdded(object sender, JackEventArgs e)
        {
            if (e.Executed)
            {
                render.Add(e.Jack);
                e.Jack.Childs?.ForEach(c => render.Add(c));
            }
            else
            {
                render.Remove(e.Jack);
                e.Jack.Childs?.ForEach(c => render.Remove(c));
                if (editor.selected.Count == 1 && editor.selected[0] == e.Jack)
                    marker.UnselectAll();
            }
            render._FullRedraw();
        }
        /// <summary>
        /// This is the mirror of OnJackAdded, without a full redraw and without touching the
        /// selection.
        /// </summary>
        private void OnJackDeleted(object sender, JackEventArgs e)
        {
            if (e.Executed)
            {
                render.Remove(e.Jack);
                e.Jack.Childs?.ForEach(c => render.Remove(c));
            }
            else
            {
                render.Add(e.Jack);
                e.Jack.Childs?.ForEach(c => render.Add(c));
            }
        }

        /// <summary>
        /// The canvases are resized for the new page before the renderer switches to it, and then
        /// the editor's selection is shown again.
        /// </summary>
        private void OnPageChanged(object sender, PageChangeEventArgs e)
        {
            Resize(e.CurrPage);
            render.Page = e.CurrPage;
            marker.Select(editor.Selected);
        }

        /// <summary>
        /// On execute, the replacement shapes are inserted at their SavedIndex before the old ones
        /// are removed. Undo reverses both steps and restores the previous selection.
        /// </summary>
        private void OnShapeChanged(object sender, ChangeShapeEventArgs e)
        {
            if (e.Executed)
            {
                e.NewShapeFragment.pastList.ForEach(s => render.Insert(s, s.SavedIndex));
                e.OldRemoveList.ForEach(s => render.Remove(s));
                marker.Select(e.NewShapeFragment.selList);
            }
            else
            {
                e.OldRemoveList.ForEach(s => render.Insert(s, s.SavedIndex));
                e.NewShapeFragment.pastList.ForEach(s => render.Remove(s));
                marker.Select(e.PrevSelected);
            }
        }

        /// <summary>
        /// Switching tools deactivates the old one, picks the first tool whose DrawTool matches,
        /// sets the marker canvas cursor to that tool's cursor and activates it.
        /// </summary>
        public DrawTool DrawTool
        {
            get => currentTool.DrawTool;

            set
            {
                currentTool?.Deactivate();
                currentTool = tools.Where(t => t.DrawTool == value).First();
                if (currentTool == null) throw new Exception("не найден tool по типу");
                markCanvas.Cursor = currentTool.Cursor;
                currentTool.Activate();
            }
        }

        /// <summary>
        /// Changing grid visibility redraws the background immediately.
        /// </summary>
        public bool GridVisible
        {
            get => gridVisible;
            set
            {
                gridVisible = value;
                DrawBackground();
            }
        }

        /// <summary>
        /// Changing the grid style redraws the background immediately.
        /// </summary>
        public GridStyle GridStyle
        {
            get => gridStyle;
            set
            {
                gridStyle = value;
                DrawBackground();
            }
        }

        /// <summary>
        /// Snapping is stored on the editor, where Keybrd and the mouse methods read it.
        /// </summary>
        public bool SnapToGrid
        {
            get => editor.SnapToGrid;
            set { editor.SnapToGrid = value; }
        }

        /// <summary>
        /// The drop point is snapped to the nearest grid multiple before the stencil is added. For
        /// example, with GridStep 10, (23, 27) becomes (20, 30).
        /// </summary>
        public void AddStencil(Stencil stencil, _Point topLeft)
        {
            Arrange(ref topLeft.x);
            Arrange(ref topLeft.y);
            editor.AddStencil(stencil, topLeft);
        }

        /// <summary>
        /// Arrow keys nudge the selection by one grid step when snapping, or one unit otherwise.
        /// With no selection, and for any other key, nothing happens. The first switch computes and
        /// border-checks the offset, and the second applies it through editor.MoveSelected.
        /// </summary>
        public void Keybrd(KeyEventArgs args)
        {
            if (!editor.selected.Any())
                return;
            int Step = editor.SnapToGrid ? editor.drawing.GridStep : 1;
            double old;
            switch (args.Key)
            {
                case Key.Up:
                    moveDy = -Step;
                    // With snapping, the first selected shape decides the offset, which is the one
                    // that puts it on the grid after stepping.
                    if (editor.SnapToGrid)
                        (moveDx, moveDy) = editor.selected[0].SnapToGrid(0, -Step, editor.drawing.GridStep);
                    // For a vertical key, the horizontal part returned by snapping is discarded,
                    // so the shape moves along one axis only.
                    moveDx = rawx = 0;
                    old = rawy = moveDy;
                    // If CheckBorders changes the offset, for example because the shape would
                    // leave the page, the key press is dropped entirely rather than moving part of
                    // the way.
                    editor.CheckBorders(ref moveDx, ref moveDy, ref rawx, ref rawy);
                    if (moveDy != old) return;
                    break;
                case Key.Down:
                    moveDy = Step;
                    if (editor.SnapToGrid)
                        (moveDx, moveDy) = editor.selected[0].SnapToGrid(0, Step, editor.drawing.GridStep);
                    moveDx = rawx = 0;
                    old = rawy = moveDy;
                    editor.CheckBorders(ref moveDx, ref moveDy, ref rawx, ref rawy);
                    if (moveDy != old) return;
                    break;
                case Key.Left:
                    moveDx = -Step;
                    if (editor.SnapToGrid)
                        (moveDx, moveDy) = editor.selected[0].SnapToGrid(-Step, 0, editor.drawing.GridStep);
                    moveDy = rawy = 0;
                    old = rawx = moveDx;
                    editor.CheckBorders(ref moveDx, ref moveDy, ref rawx, ref rawy);
                    if (moveDx != old) return;
                    break;
                case Key.Right:
                    moveDx = Step;
                    if (editor.SnapToGrid)
                        (moveDx, moveDy) = editor.selected[0].SnapToGrid(Step, 0, editor.drawing.GridStep);
                    moveDy = rawy = 0;
                    old = rawx = moveDx;
                    editor.CheckBorders(ref moveDx, ref moveDy, ref rawx, ref rawy);
                    if (moveDx != old) return;
                    break;
            }
            // The move is applied only after the checks above passed, using the axis that matches
            // the key.
            switch (args.Key)
            {
                case Key.Up:
                case Key.Down:
                    editor.MoveSelected(0, moveDy);
                    break;
                case Key.Left:
                case Key.Right:
                    editor.MoveSelected(moveDx, 0);
                    break;
            }
        }

        /// <summary>
        /// Coordinates are rounded first. The current tool's Finish gets the first chance to take
        /// the click. Otherwise the mode is chosen in this order: a hit on a marker anchor, then a
        /// hit on the selection body without Ctrl (Move), then the tool's own GetMode.
        /// </summary>
        public void MouseDown(double x, double y)
        {
            x = Math.Round(x);
            y = Math.Round(y);
            if (currentTool.Finish(x, y))
            {
                mode = EditMode.None;
                return;
            }
            // Offsets from the previous gesture are cleared, since the Size start below passes
            // moveDx and moveDy on to the tools.
            moveDx = moveDy = rawx = rawy = 0;
            mode = marker.HitAnchor(x, y);
            if (mode == EditMode.None)
            {
                if (marker.HitBody(x, y) && !IsCtrlKeyPressed)
                    mode = EditMode.Move;
                else
                    mode = currentTool.GetMode(x, y);
            }
            else if (mode == EditMode.Size && IsCtrlKeyPressed && editor.Selected.Count() == 1 && editor.Selected.First().CanBuild(marker.CurrentId))
            {
                mode = EditMode.Build;
                currentTool.BuildFromId = marker.CurrentId;
            }

            if (mode == EditMode.Build)
            {
                currentTool.Build(DrawState.Start, x, y);
                marker.HideAnchors();
            }
            else if (mode == EditMode.Draw)
                currentTool.Draw(DrawState.Start, x, y);
            else if (mode == EditMode.Move)
            {
                markCanvas.Cursor = Resource.crMove;
                marker.HideAnchors();

                startX = x;
                startY = y;
                // tmpTools is rebuilt for each gesture, one tool per selected shape, and ToolFor
                // throws if any selected shape has no tool.
                tmpTools.Clear();

                foreach (Shape shape in editor.Selected)
                {
                    Tool t = ToolFor(shape) ?? throw new Exception("t == null");
                    tmpTools.Add(t);
                    t.Move(DrawState.Start, shape, startX, startY, 0, 0);
                }
            }
            else if (mode == EditMode.Size)
            {
                markCanvas.Cursor = marker.ActiveCursor;
                marker.HideAnchors();

                startX = x;
                startY = y;

                // When the tool is changing a control itself, it handles the whole resize;
                // tmpTools is not filled, and MouseMove and MouseUp take the same branch.
                if (currentTool.IsControlChanging)
                {
                    currentTool.Size(DrawState.Start, null, marker.CurrentId, moveDx, moveDy, x, y);
                    return;
                }

                tmpTools.Clear();

                foreach (Shape shape in editor.Selected)
                {
                    Tool t = ToolFor(shape) ?? throw new Exception("t == null");
                    tmpTools.Add(t);
                    t.Size(DrawState.Start, shape, marker.CurrentId, moveDx, moveDy, x, y);
                }
            }
            else if (mode == EditMode.Rotate)
            {
                // Rotation works on the marker's current shape alone, so tmpTools holds exactly
                // one tool.
                markCanvas.Cursor = marker.ActiveCursor;
                marker.HideAnchors();
                tmpTools.Clear();
                Tool t = ToolFor(marker.CurrentShape) ?? throw new Exception("t == null");
                tmpTools.Add(t);
                t.Rotate(DrawState.Start, marker.CurrentShape, marker.CurrentId, x, y);
            }
        }

        /// <summary>
        /// With no gesture in progress, the move only gives hover feedback. Otherwise it continues
        /// the mode chosen by MouseDown, using the per-shape tools in tmpTools.
        /// </summary>
        public void MouseMove(double x, double y)
        {
            if (mode == EditMode.None)
            {
                currentTool.CursorOver(x, y);
                return;
            }
            else if (mode == EditMode.Build)
                currentTool.Build(DrawState.Resume, x, y);
            else if (mode == EditMode.Draw)
            {
                // Drawing is clamped to the page. For example, on an 800-wide page, x = -5 becomes
                // 0 and x = 900 becomes 800.
                x = x < 0 ? 0 : Math.Min(editor.ActivePage.Width, x);
                y = y < 0 ? 0 : Math.Min(editor.ActivePage.Height, y);
                currentTool.Draw(DrawState.Resume, x, y);
            }
            else if (mode == EditMode.Move)
            {
                // The raw offset is kept unsnapped and the move offset is snapped. For example,
                // with start 100, x 127 and GridStep 10, rawx is 27 and moveDx is 30.
                rawx = moveDx = x - startX;
                rawy = moveDy = y - startY;
                Arrange(ref moveDx);
                Arrange(ref moveDy);

                // With snapping, the first selected shape's port correction is subtracted so that
                // its reference point, not just the offset, lands on the grid.
                if (editor.SnapToGrid && editor.selected.Any())
                {
                    var (tlx, tly) = editor.selected[0].GetSizePort(marker.CurrentId, editor.drawing.GridStep);
                    moveDx -= tlx;
                    moveDy -= tly;
                }

                int i = 0;

                // Borders are checked after snapping, so the final offset can be pulled back off
                // the grid to stay on the page.
                editor.CheckBorders(ref moveDx, ref moveDy, ref rawx, ref rawy);
                // move each shape
                foreach (Shape shape in editor.Selected)
                {
                    tmpTools[i].Move(DrawState.Resume, shape, moveDx, moveDy, rawx, rawy);
                    i++;
                }
            }
            else if (mode == EditMode.Size)
            {
                // For sizing, the pointer is clamped to the page before the offsets are computed;
                // a non-positive coordinate becomes 0.
                x = x <= 0 ? 0 : Math.Min(x, editor.ActivePage.Width);
                y = y <= 0 ? 0 : Math.Min(y, editor.ActivePage.Height);

                moveDx = x - startX;
                moveDy = y - startY;

                // Control changes receive the unsnapped, unrotated offset.
                if (currentTool.IsControlChanging)
                {
                    currentTool.Size(DrawState.Resume, null, marker.CurrentId, moveDx, moveDy, x, y);
                    return;
                }

                Arrange(ref moveDx);
                Arrange(ref moveDy);

                if (editor.SnapToGrid && editor.Selected.Any())
                {
                    var (tlx, tly) = editor.selected[0].GetSizePort(marker.CurrentId, editor.drawing.GridStep);
                    moveDx -= tlx;
                    moveDy -= tly;
                }

                int i = 0;
                if (editor.Selected.Count() > 0)
                {
                    // For a rotated first shape, the offset is rotated by the negative angle about
                    // the origin, so tools receive it in the shape's own axes.
                    if (editor.Selected.First().Angle != 0)
                    {
                        _Point rotated = Shape.RotatePoint(new _Point(moveDx, moveDy), new _Point(0, 0), -editor.selected.First().Angle);
                        moveDx = rotated.x;
                        moveDy = rotated.y;
                    }
                    foreach (Shape shape in editor.Selected)
                    {
                        tmpTools[i].Size(DrawState.Resume, shape, marker.CurrentId, moveDx, moveDy, x, y);
                        i++;
                    }
                }
            }
            else if (mode == EditMode.Rotate)
            {
                moveDx = x - startX;
                moveDy = y - startY;
                tmpTools.First().Rotate(DrawState.Resume, marker.CurrentShape, marker.CurrentId, x, y);
            }
        }
        /// <summary>
        /// Ends the gesture with DrawState.Stop and commits it to the editor. A move or resize with
        /// zero offset counts as a click: the shape under the cursor is marked and the anchors come
        /// back.
        /// </summary>
        public void MouseUp(double x, double y)
        {
            x = Math.Round(x);
            y = Math.Round(y);

            if (mode == EditMode.Build)
            {
                currentTool.Build(DrawState.Stop, x, y);
                marker.ShowAnchors();
            }
            else if (mode == EditMode.Draw)
            {
                x = x < 0 ? 0 : Math.Min(editor.ActivePage.Width, x);
                y = y < 0 ? 0 : Math.Min(editor.ActivePage.Height, y);
                currentTool.Draw(DrawState.Stop, x, y);
            }
            else if (mode == EditMode.Move)
            {
                int i = 0;
                foreach (Shape shape in editor.Selected)
                {
                    // The Stop call passes the press point, not the offsets; the offsets are
                    // committed separately below.
                    tmpTools[i].Move(DrawState.Stop, shape, startX, startY, rawx, rawy);
                    i++;
                }

                if (moveDx != 0 || moveDy != 0)
                {
                    // A single selected text shape is moved by the raw offset, so it is not
                    // snapped to the grid.
                    if (editor.Selected.Count() == 1 && editor.Selected.First() is TextShape)
                        editor.MoveSelected(rawx, rawy);
                    else
                        editor.MoveSelected(moveDx, moveDy);
                }
                else
                {
                    currentTool.MarkShapeUnderCursor(x, y);
                    marker.ShowAnchors();
                }
                tmpTools.Clear();
            }
            else if (mode == EditMode.Size)
            {
                if (currentTool.IsControlChanging)
                {
                    currentTool.Size(DrawState.Stop, null, marker.CurrentId, moveDx, moveDy, x, y);
                }
                else
                {
                    int i = 0;
                    foreach (Shape shape in editor.Selected)
                    {
                        tmpTools[i].Size(DrawState.Stop, shape, marker.CurrentId, moveDx, moveDy, x, y);
                        i++;
                    }

                    tmpTools.Clear();

                    if (moveDx != 0 || moveDy != 0)
                    {// end of size
                        // A single shape finishes its resize through its own tool's FinishSize;
                        // several shapes are resized together by the editor.
                        if (editor.selected.Count == 1)
                        {
                            Shape shape = editor.selected[0];
                            ToolFor(shape)?.FinishSize(shape, marker.CurrentId, moveDx, moveDy, x, y);
                        }
                        else
                            editor.SizeSelected(marker.CurrentId, moveDx, moveDy);
                    }
                    else
                    {
                        currentTool.MarkShapeUnderCursor(x, y);
                        marker.ShowAnchors();
                    }
                }
            }
            else if (mode == EditMode.Rotate)
            {
                tmpTools.First().Rotate(DrawState.Stop, marker.CurrentShape, marker.CurrentId, x, y);
                if (moveDx == 0 && moveDy == 0)
                {
                    currentTool.MarkShapeUnderCursor(x, y);
                    marker.ShowAnchors();
                }
            }

            // While Ctrl is held, the marker canvas cursor is left as it is.
            if (!IsCtrlKeyPressed)
                markCanvas.Cursor = currentTool.Cursor;

            // Resetting the mode sends later mouse moves back to hover handling until the next
            // MouseDown.
            mode = EditMode.None;
            currentTool.Focus();
        }

        /// <summary>
        /// The match is on the exact runtime type, not on subclasses, and the first matching tool
        /// in registration order wins. A null shape maps to the select tool, and an unknown type
        /// throws.
        /// </summary>
        internal Tool ToolFor(Shape shape)
        {
            if (shape == null)
                return selectTool;
            else
                return tools.Where(t => t.ShapeType == shape.GetType()).FirstOrDefault() ?? throw new Exception($"не найден инструмент для {shape.GetType()}");
        }

        /// <summary>
        /// Snaps a value to the nearest multiple of editor.GridStep after cutting off its fraction,
        /// and a remainder of exactly half a step rounds away from zero. With step 10, 23 becomes
        /// 20, 25 and 27 become 30, and -27 becomes -30. GridStep must be nonzero, otherwise the
        /// modulo throws DivideByZeroException.
        /// </summary>
        public void Arrange(ref double value)
        {
            int step = editor.GridStep;
            int halfStep = step / 2;
            int mod = Math.Abs((int)value % step);
            // The mod == 0 test matters when the step is 1: halfStep is then 0, so without it
            // every value would be pushed up one unit instead of just truncated.
            if (mod < halfStep || mod == 0)
            {
                if (value < 0)
                    value = (int)value + mod;
                else
                    value = (int)value - mod;
            }
            else
            {
                if (value < 0)
                    value = (int)value - (step - mod);
                else
                    value = (int)value + (step - mod);
            }
        }

        /// <summary>
        /// The background is rebuilt from scratch on every call: a silver-outlined rectangle in the
        /// page color sized to the canvas, then grid lines only when the grid is visible and the
        /// step is greater than 1, and finally an unfilled silver-outlined rectangle added last so
        /// it is the topmost child.
        /// </summary>
        void DrawBackground()
        {
            gridCanvas.Children.Clear();
            var border = new Rectangle() { Stroke = new SolidColorBrush(System.Windows.Media.Colors.Silver), Fill = new SolidColorBrush(Helper.ToSys(editor.ActivePage.Color)) };

            Canvas.SetLeft(border, 0);
            Canvas.SetTop(border, 0);
            border.Width = gridCanvas.Width;
            border.Height = gridCanvas.Height;

            gridCanvas.Children.Add(border);

            if (gridVisible && editor.drawing.GridStep > 1)
            {
                if (this.GridStyle == GridStyle.Dot)
                {
                    var brush = new SolidColorBrush(System.Windows.Media.Colors.Blue);
                    int step = editor.drawing.GridStep;
                    for (int i = step; i < gridCanvas.Width; i += step)
                    {
                        // The dot style draws only vertical lines, each dashed 1 on and step - 1
                        // off, so a dot appears every step along it. The 0.5 shift centers each
                        // 1-pixel line on a device pixel so WPF draws it sharply.
                        Line l = new System.Windows.Shapes.Line()
                        {
                            StrokeDashArray = new DoubleCollection() { 1, step - 1 },
                            StrokeThickness = 1,
                            Stroke = brush,
                            X1 = i + 0.5,
                            Y1 = 0,
                            X2 = i + 0.5,
                            Y2 = gridCanvas.Height
                        };
                        gridCanvas.Children.Add(l);
                    }
                }
                else
                {
                    // Both grid colors are parsed from hex strings, and the line grid is drawn
                    // only if both parse to a Color.
                    if (ColorConverter.ConvertFromString("#FFE4E4E4") is Color minorLineColor)
                    {
                        var minorLineBrush = new SolidColorBrush(minorLineColor);
                        if (ColorConverter.ConvertFromString("#FFCFCFCF") is Color majorLineColor)
                        {
                            var majorLineBrush = new SolidColorBrush(majorLineColor);
                            // Every fifth line uses the darker major brush, counted from the first
                            // line. For example, with step 10 the major lines fall at 50, 100, 150
                            // and so on, on both axes, because cnt is reset before the horizontal
                            // lines.
                            int step = editor.drawing.GridStep, barstep = 5, cnt = 0;
                            for (int i = step; i < gridCanvas.Width; i += step)
                            {
                                cnt++;
                                Line l = new System.Windows.Shapes.Line()
                                {
                                    Stroke = cnt % barstep == 0 ? majorLineBrush : minorLineBrush,
                                    X1 = i + 0.5,
                                    Y1 = 0,
                                    X2 = i + 0.5,
                                    Y2 = gridCanvas.Height
                                };
                                gridCanvas.Children.Add(l);
                            }

                            cnt = 0;
                            for (int i = step; i < gridCanvas.Height; i += step)
                            {
                                cnt++;
                                Line l = new System.Windows.Shapes.Line()
                                {
                                    Stroke = cnt % barstep == 0 ? majorLineBrush : minorLineBrush,
                                    X1 = 0,
                                    Y1 = i + 0.5,
                                    X2 = gridCanvas.Width,
                                    Y2 = i + 0.5
                                };
                                gridCanvas.Children.Add(l);
                            }
                        }
                    }
                }
            }

            border = new Rectangle() { Stroke = new SolidColorBrush(System.Windows.Media.Colors.Silver) };

            gridCanvas.Children.Add(border);
        }

        /// <summary>
        /// Forwards to the editor, which creates the jump destination at (x, y) for the given
        /// source.
        /// </summary>
        public JumpDstShape AddJumpDestination(double x, double y, JumpSrcShape src)
            => editor.AddJumpDestination(x, y, src);
    }
}

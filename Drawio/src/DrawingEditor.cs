/*
 * Acts as the single entry point through which a UI edits a Drawing. Most edits follow one path:
 * check the current selection, build a command object, and push it onto CommandStack so Undo and
 * Redo can step through them. Events are raised directly or handed to those commands as delegates.
 * When nothing is selected, style changes replace the active pen, fill or font instead, and newly
 * drawn shapes take those. The selection is a list kept in the active page's z-order, and page
 * switches save and restore it per page through PageState. TextMeter must be assigned before text,
 * jack or jump shapes are created.
 */
#nullable enable
using System;
using System.Linq;
using System.Collections.Generic;
using Drawio.Media;
using Drawio.Widgets;
using Drawio.Shapes;
using Drawio.Commands;
using Drawio.Stencils;

namespace Drawio
{
    /// <summary>
    /// Holds the edited drawing, the active styles, the live selection with a parallel click-order
    /// list for alignment, and the command stack.
    /// </summary>
    public class DrawingEditor
    {
        /// <summary>
        /// The model being edited, fixed at construction; pens, fills, fonts and pages are obtained
        /// from it.
        /// </summary>
        public readonly Drawing drawing;

        #region Модификация страницы
        // события модификации страницы и фигур

        public event EventHandler<ModifiedEventArgs>? OnModified;
        /// <summary>
        /// Most of these events are not invoked in this class; they are passed into the matching
        /// command constructors, such as OnPageAdded into AddPageCommand. OnPasted and
        /// OnConnDeleted are also invoked directly further down.
        /// </summary>
        public event EventHandler<PageEventArgs>? OnPageAdded;
        public event EventHandler<PageEventArgs>? OnPageDeleted;
        public event EventHandler<PageEventArgs>? OnPagePropertiesChanged;
        public event EventHandler<ShapeEventArgs>? OnShapeAdded;
        public event EventHandler<ShapesDeletedEventArgs>? OnShapesDeleted;
        public event EventHandler<JackEventArgs>? OnJackAdded;
        public event EventHandler<JackEventArgs>? OnJackDeleted;
        public event EventHandler<PasteEventArgs>? OnPasted;
        public event EventHandler<ShapesMoveEventArgs>? OnShapesMoved;
        public event EventHandler<ShapesSizeEventArgs>? OnShapesSized;
        public event EventHandler<ShapesAngleEventArgs>? OnShapesRotated;
        public event EventHandler<ConnShape>? OnConnResized;
        public event EventHandler<ConnShape>? OnConnDeleted;

        /// <summary>
        /// Raw modified flag; RaiseModified reports this field, not the IsModified getter.
        /// </summary>
        private bool isModified;
        public virtual bool IsModified
        {
            // When the flag is set, the editor counts as modified only while CommandStack.Current
            // is 0 or more, so undoing back past the first command reads as unmodified even though
            // the flag stays true.
            get => isModified ? CommandStack.Current >= 0 : isModified;
            // Every assignment raises OnModified, even when the value does not change.
            protected internal set
            {
                isModified = value;
                RaiseModified();
            }
        }

        /// <summary>
        /// Delegate that returns the measured size of a string in a given font. DrawText, AddInput
        /// and AddOutput throw if it is null. The jump methods call it with the null-forgiving
        /// operator and fail with a null reference instead.
        /// </summary>
        public TextMeter? TextMeter { get; internal set; }
        public ActialCenterPosition? ActialCenterPosition { get; internal set; }
        public ActialBoundPosition? ActialBoundPosition { get; internal set; }

        #endregion

        #region Активные свойства

        // события изменения активных свойств

        private Page activePage;
        /// <summary>
        /// Switching pages stores the current selection in the old page's PageState and then loads
        /// the new page's stored selection. Both pages must have an entry in pageStates, or the
        /// dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public Page ActivePage
        {
            get => activePage;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(activePage));
                // This must run before activePage is reassigned, otherwise the selection would be
                // saved under the new page.
                var ps = pageStates[activePage];
                ps.Store(selected);

                activePage = value ?? throw new ArgumentNullException(""); ;

                // The click-order list only makes sense on one page, so it is discarded on every
                // switch.
                alignList.Clear();

                ps = pageStates[activePage];
                selected.Clear();
                selected.AddRange(ps.selected);
                // The stored list is re-sorted against the new page's shape order before listeners
                // are told about it.
                Sort(selected);
                
                // The page-change event fires before the selection event, so handlers see the new
                // page first.
                OnActivePageChanged?.Invoke(this, new PageChangeEventArgs(activePage));
                OnSelected?.Invoke(this, new SelectEventArgs(selected));
            }
        }
        /// <summary>
        /// Clears the saved selections of every page, but leaves the live selected list untouched.
        /// </summary>
        protected void PageStatesClearSelected()
        {
            foreach (var kvp in pageStates)
                kvp.Value.selected.Clear();
        }

        private Pen activePen;
        /// <summary>
        /// Rejects null, stores the pen that drawing.GetPen returns for the given value, and raises
        /// OnActivePenChanged.
        /// </summary>
        public Pen ActivePen
        {
            get => activePen;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(ActivePen));
                activePen = drawing.GetPen(value);
                OnActivePenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private Fill activeFill;
        public Fill ActiveFill
        {
            get => activeFill;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(ActiveFill));
                activeFill = drawing.GetFill(value);
                OnActiveFillChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private Font activeFont;
        /// <summary>
        /// Unlike ActivePen and ActiveFill, assigning the active font raises no event.
        /// </summary>
        public Font ActiveFont
        {
            get => activeFont;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(ActiveFont));
                activeFont = drawing.GetFont(value);
            }
        }

        /// <summary>
        /// A 9-point label font and a lime connector fill, created in the constructor and used for
        /// jack captions, jump captions and connectors.
        /// </summary>
        private Font jackTextFont;
        private Fill connectorFill;

        /// <summary>
        /// Proxies the drawing's own flag, so the snap setting is stored with the drawing rather
        /// than with the editor.
        /// </summary>
        internal bool SnapToGrid
        {
            get => drawing.IsSnapToGrid;
            set => drawing.IsSnapToGrid = value;
        }
        /// <summary>
        /// Returns 1 when snapping is off, so step arithmetic in AddInput and AddOutput degrades to
        /// whole units; for example, a text height of 16 then gives an offset of (16/1+1)*1 = 17.
        /// </summary>
        public int GridStep => SnapToGrid ? drawing.GridStep : 1;

        #endregion

        #region События изменения активных свойств

        public event EventHandler<PageChangeEventArgs>? OnActivePageChanged;
        public event EventHandler? OnActiveFillChanged;
        public event EventHandler? OnActivePenChanged;
        public event EventHandler<PenEventArgs>? OnPenChanged;
        public event EventHandler<FillEventArgs>? OnFillChanged;
        public event EventHandler<FontEventArgs>? OnFontChanged;
        public event EventHandler<SelectEventArgs>? OnSelected;
        public event EventHandler<ShapeEventArgs>? OnShapesGrouped;
        public event EventHandler<ShapeEventArgs>? OnShapesUngrouped;
        public event EventHandler<TextEventArgs>? OnTextModified;
        public event EventHandler<ShapeEventArgs>? OnShapeModified;
        public event EventHandler<ShapeEventArgs>? OnShapeOrdered;
        public event EventHandler<ShapesEventArgs>? OnShapesAligned;
        public event EventHandler<ConnShape>? OnInversionOn;
        public event EventHandler<ConnShape>? OnInversionOff;

        public event EventHandler<ChangeShapeEventArgs>? OnShapeChanged;
        #endregion

        #region Выделение и истоия команд

        /// <summary>
        /// Current selection, kept sorted by index in activePage.Shapes through Sort. Commands
        /// receive this list instance directly.
        /// </summary>
        protected internal readonly List<Shape> selected = new();

        public IEnumerable<Shape> Selected => selected;

        public CommandStack CommandStack { get; }

        // состояние страниц - копии выделения
        private readonly Dictionary<Page, PageState> pageStates = new();

        // список выровненных объектов
        private List<Shape> alignList = new();

        #endregion

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="drawing">Ссылка на схему.</param>
        /// <param name="cmdStackCapacity">Объём стека выполненных команд.</param>
        /// <exception cref="ArgumentNullException">exc.ParamName = drawing</exception>
        public DrawingEditor(Drawing drawing, int cmdStackCapacity)
        {
            // Validation order: the drawing must be non-null and must hold at least one page. The
            // first page becomes active.
            this.drawing = drawing ?? throw new ArgumentNullException(nameof(drawing));

            if (this.drawing.Pages == null)
                throw new Exception("drawing.pages == null");

            if (this.drawing.Pages.Count == 0)
                throw new Exception("drawing.pages.Count == 0");

            activePage = this.drawing.Pages[0];
            // The first existing pen, fill and font become active; when a collection is empty, a
            // default is created through the drawing.
            activePen = drawing.Pens.Count == 0
                      ? drawing.GetPen(Colors.Black, 1.0, LineCap.Flat, LineCap.Flat, LineType.Solid)
                      : drawing.Pens[0];
            // A missing fill is built with new Fill and added to drawing.Fills directly, not
            // through GetFill as the pen and font defaults are.
            if (drawing.Fills.Count == 0)
            {
                Color defaultFC = Colors.PowderBlue;
                activeFill = new Fill() { Color = defaultFC };
                drawing.Fills.Add(activeFill);
            }
            else
            {
                activeFill = drawing.Fills[0];
            }
            activeFont = drawing.Fonts.Count == 0
                       ? drawing.GetFont("Segoe UI", 12.0, Colors.Black, Colors.Transparent, FontStyles.Normal, FontWeight.Normal)
                       : drawing.Fonts[0];

            jackTextFont = drawing.GetFont("Segoe UI", 9.0, Colors.Black, Colors.Transparent, FontStyles.Normal, FontWeight.Normal);

            connectorFill = drawing.GetFill(Colors.Lime);

            // Every page that exists now gets a PageState, which the ActivePage setter requires.
            // AddPageCommand and DeletePageCommand are handed the same dictionary later.
            CommandStack = new CommandStack(cmdStackCapacity);

            drawing.Pages.ForEach(p => pageStates.Add(p, new PageState()));
        }

        /// <summary>
        /// Overridable connection gates. The base versions only reject null jacks and connecting a
        /// jack to itself; DrawConnector adds the side checks.
        /// </summary>
        public virtual bool CanBeginConnect(JackShape jack) => jack != null;

        public virtual bool CanConnect(JackShape beginJack, JackShape endJack)
            => beginJack != null && endJack != null && beginJack != endJack;

        /// <summary>
        /// Walks the selection in z-order and returns the first font any shape reports, or null
        /// when nothing is selected or no selected shape has a font.
        /// </summary>
        private Font? FindFirstFont()
        {
            if (selected.Count > 0)
            {
                foreach (var shape in selected)
                {
                    if (shape.FindFirstFont() is Font f)
                        return f;
                }
            }
            return null;
        }

        private Fill? FindFirstFill()
        {
            if (selected.Count > 0)
            {
                foreach (var shape in selected)
                {
                    if (shape.FindFirstFill() is Fill f)
                        return f;
                }
            }
            return null;
        }

        /// <summary>
        /// The fill or font that style controls should display: the first one found in the
        /// selection, falling back to the active style.
        /// </summary>
        public Fill GetActualFill() =>FindFirstFill() ?? ActiveFill;
        public Font GetActualFont() => FindFirstFont() ?? ActiveFont;

        /// <summary>
        /// Returns null only for an empty selection. Otherwise each selected shape appends the text
        /// shapes that props applies to. Callers dereference the result with the null-forgiving
        /// operator because they have already checked that the selection is not empty.
        /// </summary>
        private List<TextShape>? FindTextInSelected(FontProperties props)
        {
            if (selected.Count == 0)
                return null;

            var list = new List<TextShape>();
            selected.ForEach(s => s.FillTextShapes(list, props));
            return list;
        }

        /// <summary>
        /// If any selected shape has a font, this pushes an undoable command over the collected
        /// text shapes, doing nothing when none are collected. Otherwise it replaces the active
        /// font with one that differs only in foreground, which is not undoable.
        /// </summary>
        public void ChangeFontForeground(Color value)
        {
            if (selected.Count > 0 && FindFirstFont() != null)
            {
                var textList = FindTextInSelected(FontProperties.Foreground);
                if (textList!.Count == 0)
                    return;

                PushCommand(new ChangeFontForegraoundCommand(this, textList, value, OnFontChanged));
            }
            else
            {
                var curFont = activeFont;
                ActiveFont = drawing.GetFont(curFont.Face, curFont.Size, value,
                                     curFont.Background, curFont.Style, curFont.Weight);
            }
        }

        /// <summary>
        /// Same two-way pattern as ChangeFontForeground, changing the font family.
        /// </summary>
        public void ChangeFontFamily(string value)
        {
            if (selected.Count > 0 && FindFirstFont() != null)
            {
                var textList = FindTextInSelected(FontProperties.Family);
                if (textList!.Count == 0)
                    return;

                PushCommand(new ChangeFontFamilyCommand(this, textList, value, OnFontChanged));
            }
            else
            {
                var curFont = activeFont;
                ActiveFont = drawing.GetFont(value, curFont.Size, curFont.Foreground,
                                     curFont.Background, curFont.Style, curFont.Weight);
            }
        }

        /// <summary>
        /// Same two-way pattern, changing the font size.
        /// </summary>
        public void ChangeFontSize(double value)
        {
            if (selected.Count > 0 && FindFirstFont() != null)
            {
                var textList = FindTextInSelected(FontProperties.Size);
                if (textList!.Count == 0)
                    return;

                PushCommand(new ChangeFontSizeCommand(this, textList, value, OnFontChanged));
            }
            else
            {
                var curFont = activeFont;
                ActiveFont = drawing.GetFont(curFont.Face, value, curFont.Foreground,
                                     curFont.Background, curFont.Style, curFont.Weight);
            }
        }

        /// <summary>
        /// With a font in the selection, the command receives the flag together with isSet. Without
        /// one, the active font's style bits are recomputed below.
        /// </summary>
        public void ChangeFontStyle(FontStyles style, bool isSet)
        {
            if (selected.Count > 0 && FindFirstFont() != null)
            {
                var textList = FindTextInSelected(FontProperties.Size);
                if (textList!.Count == 0)
                    return;

                PushCommand(new ChangeFontStyleCommand(this, textList, style, isSet, OnFontChanged));
            }
            else
            {
                var curFont = activeFont;
                FontStyles curStyle = curFont.Style;

                switch (style)
                {
                    case FontStyles.Bold:
                        // isSet true ORs the flag in; false applies XOR, which flips the bit from
                        // its current value. For example, Bold|Italic with Italic cleared becomes
                        // Bold.
                        curStyle = isSet
                                 ? curStyle | FontStyles.Bold
                                 : curStyle ^ FontStyles.Bold;
                        break;

                    case FontStyles.Italic:
                        curStyle = isSet
                                 ? curStyle | FontStyles.Italic
                                 : curStyle ^ FontStyles.Italic;
                        break;

                    case FontStyles.Underline:
                        curStyle = isSet
                                 ? curStyle | FontStyles.Underline
                                 : curStyle ^ FontStyles.Underline;
                        break;

                    case FontStyles.Strike:
                        curStyle = isSet
                                 ? curStyle | FontStyles.Strike
                                 : curStyle ^ FontStyles.Strike;
                        break;

                    default:
                        // Any style value other than the four single flags resets the active style
                        // to Normal.
                        curStyle = FontStyles.Normal;
                        break;
                }

                ActiveFont = drawing.GetFont(curFont.Face, curFont.Size, curFont.Foreground,
                                     curFont.Background, curStyle, curFont.Weight);
            }
        }

        /// <summary>
        /// Overridable gate; when it returns false, ChangeFillColor does nothing at all, including
        /// on the active fill.
        /// </summary>
        public virtual bool CanChangeFillColor() => true;

        /// <summary>
        /// With a selection, each shape adds itself to the list only if it accepts a fill change,
        /// and the command is pushed even if that list ends up empty. The optional callback is
        /// handed to the command.
        /// </summary>
        public void ChangeFillColor(Color value, Action<Color>? changed = null)
        {
            if (!CanChangeFillColor())
                return;

            if (selected.Count > 0)
            {
                var list = new List<Shape>();
                selected.ForEach(s => s.AddIfCanChangeFillColor(list));
                PushCommand(new ChangeFillColorCommand(this, list, value, OnFillChanged, changed));
            }
            else
            {
                ActiveFill = drawing.GetFill(value);
            }
        }

        public virtual bool CanChangePenColor() => true;

        /// <summary>
        /// The two callbacks are handed to the command so a control can be updated both when the
        /// change is applied and when it is cancelled.
        /// </summary>
        public void ChangePenColor(Color value, Action<Color>? execForControl = null, Action<Color>? cancelForControl = null)
        {
            if (!CanChangePenColor())
                return;

            if (selected.Count > 0)
            {
                var list = new List<Shape>();
                selected.ForEach(s => s.AddIfCanChangePenColor(list));
                PushCommand(new ChangePenColorCommand(this, list, value, OnPenChanged, execForControl, cancelForControl));
            }
            else
            {
                var curPen = activePen;
                ActivePen = drawing.GetPen(value, curPen.Thickness, curPen.StartCap, curPen.EndCap, curPen.LineType);
            }
        }

        public virtual bool CanChangePenThickness() => true;

        /// <summary>
        /// Same pattern as ChangePenColor, keeping every property of the current pen except its
        /// thickness.
        /// </summary>
        public void ChangePenThickness(double value, Action<double>? execForControl = null, Action<double>? cancelForControl = null)
        {
            if (!CanChangePenThickness())
                return;

            if (selected.Count > 0)
            {
                var list = new List<Shape>();
                selected.ForEach(s => s.AddIfCanChangePenThickness(list));
                PushCommand(new ChangePenThicknessCommand(this, list, value, OnPenChanged, execForControl, cancelForControl));
            }
            else
            {
                var curPen = activePen;
                ActivePen = drawing.GetPen(curPen.Color, value, curPen.StartCap, curPen.EndCap, curPen.LineType);
            }
        }

        public virtual bool CanChangePenStyle() => true;

        /// <summary>
        /// Same pattern, changing only the pen's line type.
        /// </summary>
        public void ChangePenStyle(LineType value, Action<LineType>? callback = null)
        {
            if (!CanChangePenStyle())
                return;

            if (selected.Count > 0)
            {
                var list = new List<Shape>();
                selected.ForEach(s => s.AddIfCanChangePenStyle(list));
                PushCommand(new ChangePenStyleCommand(this, list, value, OnPenChanged, callback));
            }
            else
            {
                var curPen = activePen;
                ActivePen = drawing.GetPen(curPen.Color, curPen.Thickness, curPen.StartCap, curPen.EndCap, value);
            }
        }

        /// <summary>
        /// Central push point that rejects null. Several methods below call CommandStack.Push
        /// directly and skip this check.
        /// </summary>
        public void PushCommand(Command command)
        {
            if (command == null)
                throw new ArgumentNullException(nameof(command));

            CommandStack.Push(command);
        }

        /// <summary>
        /// Silently ignored when there is nothing to undo. OnModified is raised afterwards because
        /// the IsModified getter depends on CommandStack.Current.
        /// </summary>
        public void Undo(int commandCount = 1)
        {
            if (!CommandStack.CanUndo)
                return;

            CommandStack.Undo(commandCount);
            RaiseModified();
        }

        public bool UndoCanExecute => CommandStack.CanUndo;

        /// <summary>
        /// Mirror of Undo for the redo side.
        /// </summary>
        public void Redo(int commandCount = 1)
        {
            if (!CommandStack.CanRedo)
                return;

            CommandStack.Redo(commandCount);
            RaiseModified();
        }

        public bool RedoCanExecute => CommandStack.CanRedo;





        /// <summary>
        /// Pushes a cut command that combines a copy fragment and a delete command, and returns the
        /// fragment so the caller can hold it as clipboard content.
        /// </summary>
        public virtual PageFragment? Cut()  
        {
            if (CutCanExecute)
            {
                var cmd = CreateCutCommand();
                CommandStack.Push(cmd);
                return cmd.Fragment;
            }
            return null;
        }

        public virtual bool CutCanExecute => selected.Count > 0;

        /// <summary>
        /// Returns null when the selection is empty, when the copy fragment holds no shapes, or
        /// when no delete command can be built.
        /// </summary>
        protected CutCommand? CreateCutCommand()
        {
            if (CutCanExecute)
            {
                var fragment = CreateCopy();
                if (fragment != null)
                {
                    var dsc = CreateDeleteCommand();
                    if (dsc != null)
                    {
                        return new CutCommand(this, fragment, dsc);
                    }
                }
                return null;
            }
            return null;
        }


        public virtual PageFragment? Copy()
        {
            if (!CopyCanExecute)
                return null;

            return CreateCopy();
        }

        public virtual bool CopyCanExecute => selected.Count > 0;

        /// <summary>
        /// Builds a non-pasted, non-stencil fragment from the selection, and returns null when the
        /// fragment's deepList is empty.
        /// </summary>
        protected PageFragment? CreateCopy()
        {
            if (CopyCanExecute)
            {
                var fragment = new PageFragment(selected, pasted: false, isStencil: false);
                if (fragment.deepList.Any())
                {
                    return fragment;
                }
                return null;
            }
            return null;
        }

        /// <summary>
        /// Wraps the fragment in a paste command and pushes it; null is rejected before any command
        /// is built.
        /// </summary>
        public virtual void Paste(PageFragment frag)
        {
            if (frag == null)
                throw new ArgumentNullException(nameof(frag));

            CommandStack.Push(CreatePasteFragmentCommand(frag));
        }

        /// <summary>
        /// Only moves the fragment's selList shapes in place by the given offset, passing selList
        /// as the set being moved. Nothing is pushed or added to a page.
        /// </summary>
        public void PasteWithOffset(PageFragment frag, int offsetX, int offsetY)
        {
            if (frag == null)
                throw new ArgumentNullException(nameof(frag));

            frag.selList.ForEach(s => s.Move(offsetX, offsetY, frag.selList));
        }

        /// <summary>
        /// Shared factory used by Paste, AddStencilToPage and PullShapeFragment; it passes both the
        /// paste and page-properties events to the command.
        /// </summary>
        protected internal PasteFragmentCommand CreatePasteFragmentCommand(PageFragment frag)
        {
            if (frag == null)
                throw new ArgumentNullException(nameof(frag));

            return new PasteFragmentCommand(this, frag, OnPasted, OnPagePropertiesChanged);
        }

        public virtual void Delete()
        {
            if (DeleteCanExecute)
                CommandStack.Push(CreateDeleteCommand());
        }

        public virtual bool DeleteCanExecute => selected.Any();

        /// <summary>
        /// Passes the live selected list itself, not a copy made here, and returns null for an
        /// empty selection.
        /// </summary>
        protected DeleteShapesCommand? CreateDeleteCommand()
        {
            if (DeleteCanExecute)
                return new DeleteShapesCommand(this, selected, OnShapesDeleted);
            return null;
        }

        /// <summary>
        /// The page is constructed immediately and returned to the caller, while adding it to the
        /// drawing goes through the pushed command.
        /// </summary>
        public Page AddPage(int width, int height, string title)
        {
            var page = new Page(drawing, width, height, title);
            CommandStack.Push(new AddPageCommand(this, page, OnPageAdded, pageStates));
            return page;
        }

        /// <summary>
        /// Always targets activePage, whatever page the caller has in mind.
        /// </summary>
        public void ChangePageProperties(string name, int width, int height, int gridStep)
        {
            CommandStack.Push(new PagePropertiesCommand(this, activePage, OnPagePropertiesChanged, new PageProps()
            {
                Name = name,
                Width = width,
                Height = height,
                GridStep = gridStep
            }));
        }

        /// <summary>
        /// Does not consult DeletePageCanExecute; that gate is separate and up to the caller.
        /// </summary>
        public void DeletePage(Page page)
        {
            CommandStack.Push(new DeletePageCommand(this, page, OnPageDeleted, pageStates));
        }

        /// <summary>
        /// Keeps at least one page, matching the constructor's requirement and the ActivePage
        /// setter's reliance on a page existing.
        /// </summary>
        public virtual bool DeletePageCanExecute => drawing.Pages.Count > 1;


        /// <summary>
        /// Overridable hook with an empty base body.
        /// </summary>
        public virtual void CleanPageFromMemory(Page page) { }


        /// <summary>
        /// Steps: grow the page if the stencil does not fit, let the stencil check its border
        /// against the page, build a pasted stencil fragment, then shift its top-level shapes so
        /// the stencil's margin is dropped. For example, topLeft (100,50) with Margin 10 shifts by
        /// (90,40). The paste itself goes through the overridable AddStencilToPage.
        /// </summary>
        public void AddStencil(Stencil stencil, _Point topLeft)
        {
            IncreasePageIfNecessary(activePage, stencil.ContentWidth, stencil.ContentHeight);

            stencil.CheckBorder(topLeft, activePage);

            var frag = new PageFragment(stencil.Selected, true, true);
            frag.selList.ForEach(s => s.Move(topLeft.x - stencil.Margin, topLeft.y - stencil.Margin, frag.deepList));

            AddStencilToPage(stencil, frag);
        }

        /// <summary>
        /// Triggers when either content dimension is at least the page's. The new size comes from
        /// the page's minimized bound truncated to int, and the drawing's grid step is kept. The
        /// result is a separate undoable command pushed before the paste.
        /// </summary>
        private void IncreasePageIfNecessary(Page page, double width, double height)
        {
            if (width >= page.Width || height >= page.Height)
            {
                var contentBound = page.GetMinimizeBound();
                ChangePageProperties(page.Name, (int)contentBound.Width, (int)contentBound.Height, page.Drawing.GridStep);
            }

        }

        protected virtual void AddStencilToPage(Stencil stencil, PageFragment frag)
        {
            var cmd = CreatePasteFragmentCommand(frag);
            CommandStack.Push(cmd);
        }


        /// <summary>
        /// Returns null for a missing jack or for two inputs or two outputs. Otherwise it pushes a
        /// standard connector command and returns the connector it created.
        /// </summary>
        public virtual ConnShape? DrawConnector(JackShape? src, JackShape? dst, TargetConnector tc)
        {
            if (src == null || dst == null) return null;
            if (src.side == JackSide.Input && dst.side == JackSide.Input) return null;
            if (src.side == JackSide.Output && dst.side == JackSide.Output) return null;

            var cmd = MakeConnectorCommand(src, dst, ConnectorType.Standard, tc);
            CommandStack.Push(cmd);
            return cmd.Connector;
        }

        /// <summary>
        /// Rounds to the nearest grid line only when snapping is on, after truncating the fraction.
        /// With a step of 10 (half 5): 23.7 becomes 23, delta 3 gives 20; 26 gives delta 6 and 30;
        /// 25 gives delta 5, which is not below half, so 30.
        /// </summary>
        public void Arrange(ref double value)
        {
            if (SnapToGrid)
            {
                var step = drawing.GridStep;
                var half = step / 2;
                var delta = (int)value % step;
                value = delta < half ? (int)value - delta : (int)value + (step - delta);
            }
        }

        /// <summary>
        /// Always snaps, regardless of SnapToGrid, then adds half a step to land on a cell centre.
        /// With a step of 10: 23 becomes 20 and then 25.
        /// </summary>
        public void ArrangeMiddle(ref double value)
        {
            var step = drawing.GridStep;
            var half = step / 2;
            var delta = (int)value % step;
            value = delta < half ? (int)value - delta : (int)value + (step - delta);
            value += half;
        }

        /// <summary>
        /// Creates a jump source at the snapped point, moved up by 5, with a caption label 2 units
        /// below it and an input jack on its left edge. One AddSrcJumpCommand carries both the
        /// shape and the command for the connector from src to the new jack.
        /// </summary>
        public JumpSrcShape? AddJumpSource(double x, double y, JackShape src)
        {
            // The bounds test uses the unsnapped coordinates and the drawing's jump size.
            if (OutOfPage(new Rect(x, y, drawing.JumpWidth, drawing.JumpHeight))) return null;

            Arrange(ref x);
            Arrange(ref y);

            var srcShape = new JumpSrcShape(activePage)
            {
                X = x,
                Y = y - 5,
                Pen = drawing.JumpPen!,
                Fill = drawing.JumpFill!,
                Caption = GetJumpSourceText(src)
            };

            // The label text is a single space; its size comes from TextMeter with the jack font.
            string title = " ";
            var size = TextMeter!(title, jackTextFont);
            double fx = srcShape.X;
            double fy = srcShape.Y + srcShape.Height + 2;
            Margin margin = new(0, 0);
            var jackSrcNumber = new TextShape(activePage, fx, fy, size.Width, size.Height, margin)
            {
                font = jackTextFont!,
                Pen = activePen,
                Fill = drawing.GetFill(Colors.Transparent),
                text = title,
                Selectable = false,
                bx = RelativeHorzAlignment.RightIn,
                by = RelativeVertAlignment.TopOut
            };
            srcShape.AddChild(jackSrcNumber);
            jackSrcNumber.Parent = srcShape;


            // The jack sits just left of the shape (X minus SIZE) at half its height, and offy
            // keeps that vertical offset from the shape's top.
            var x2 = srcShape.X - JackShape.SIZE;
            var off2 = srcShape.Height / 2;
            var dstJack = new JackShape(activePage)
            {
                X = x2,
                Y = srcShape.Y + off2,
                offy = off2,
                Width = JackShape.SIZE,
                Height = JackShape.SIZE,
                size = JackShape.SIZE,
                side = JackSide.Input,
                Pen = srcShape.Pen,
                Fill = srcShape.Fill,
                Data = src.Data
            };

            // The shape takes the new jack's Data, which is src.Data.
            srcShape.Data = dstJack.Data;
            srcShape.AddChild(dstJack);

            // The connector type comes from the overridable GetConnectorType, and no target
            // connector is passed.
            CommandStack.Push(new AddSrcJumpCommand(this, srcShape, OnShapeAdded,
                MakeConnectorCommand(src, dstJack, GetConnectorType(src, dstJack), null)));
            IsModified = true;

            return srcShape;
        }

        protected virtual ConnectorType GetConnectorType(JackShape src, JackShape dst) => ConnectorType.Standard;

        /// <summary>
        /// Returns the text of src's first child when that child is a TextShape, and otherwise null
        /// despite the non-nullable return type. When Childs is non-null, it must hold at least one
        /// element, or indexing throws.
        /// </summary>
        protected virtual string GetJumpSourceText(JackShape src)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));

            if (src.Childs != null)
                if (src.Childs[0] is TextShape textShape)
                    return textShape.text;

            return null!;
        }

        /// <summary>
        /// Mirror of AddJumpSource: the shape is offset by (-20, -5), src's caption is measured and
        /// placed directly above the shape, and an output jack sits at the right edge with
        /// src.Data. Only the shape command is pushed; no connector is built here.
        /// </summary>
        public JumpDstShape? AddJumpDestination(double x, double y, JumpSrcShape src)
        {
            if (OutOfPage(new Rect(x, y, drawing.JumpWidth, drawing.JumpHeight))) return null;

            Arrange(ref x);
            Arrange(ref y);

            var dstShape = new JumpDstShape(activePage, src)
            {
                X = x - 20,
                Y = y - 5,
                Pen = drawing.JumpPen!,
                Fill = drawing.JumpFill!
            };

            var caption = src.Caption;
            var size = TextMeter!(caption, jackTextFont);
            double fx = dstShape.X;
            // The label's bottom edge touches the shape's top edge.
            double fy = dstShape.Y - size.Height;

            Margin margin = new(0, 0);
            var jackSrcCaption = new TextShape(activePage, fx, fy, size.Width, size.Height, margin)
            {
                font = jackTextFont!,
                Pen = activePen,
                Fill = drawing.GetFill(Colors.Transparent),
                text = caption,
                Selectable = false,
                bx = RelativeHorzAlignment.RightIn,
                by = RelativeVertAlignment.TopOut
            };
            dstShape.AddChild(jackSrcCaption);
            jackSrcCaption.Parent = dstShape;

            var x2 = dstShape.X + dstShape.Width;
            var off2 = dstShape.Height / 2;
            var srcJack = new JackShape(activePage)
            {
                X = x2,
                Y = dstShape.Y + off2,
                offy = off2,
                Width = JackShape.SIZE,
                Height = JackShape.SIZE,
                size = JackShape.SIZE,
                side = JackSide.Output,
                Pen = dstShape.Pen,
                Fill = dstShape.Fill,
                Data = src.Data
            };
            dstShape.Data = src.Data;
            dstShape.AddChild(srcJack);

            CommandStack.Push(new AddDstJumpCommand(this, dstShape, OnShapeAdded));
            IsModified = true;

            return dstShape;
        }

        #region Рисование

        /// <summary>
        /// Draw methods default to selectable and push an add command. The matching Make methods
        /// only build the shape, default to non-selectable and return null when it falls outside
        /// the page.
        /// </summary>
        public RectShape? DrawRectangle(double x, double y, double width, double height,
            bool selectable = true, double radiusX = 0, double radiusY = 0)
        {
            var shape = MakeRectangle(x, y, width, height, radiusX, radiusY, selectable);
            if (shape == null)
                return null;
            CommandStack.Push(new AddShapeCommand(this, shape, OnShapeAdded!));
            return shape;
        }

        /// <summary>
        /// Parameter order differs from DrawRectangle: here selectable comes last.
        /// </summary>
        public RectShape? MakeRectangle(double x, double y, double width, double height,
            double radiusX = 0, double radiusY = 0, bool selectable = false)
        {
            if (OutOfPage(new Rect(x, y, width, height))) return null;

            return new RectShape(activePage, x, y, width, height, activePen, activeFill, radiusX, radiusY)
            {
                Selectable = selectable
            };
        }

        public ElliShape? DrawEllipse(double x, double y, double width, double height, bool selectable = true)
        {
            var shape = MakeEllipse(x, y, width, height, selectable);
            if (shape == null)
                return null;
            CommandStack.Push(new AddShapeCommand(this, shape, OnShapeAdded!));
            return shape;
        }

        public ElliShape? MakeEllipse(double x, double y, double width, double height, bool selectable = false)
        {
            if (OutOfPage(new Rect(x, y, width, height))) return null;

            return new ElliShape(activePage, x, y, width, height, activePen, activeFill)
            {
                Selectable = selectable
            };
        }

        /// <summary>
        /// The values are handed to LineShape unchanged. DrawLineClosed differs only in passing
        /// true to build a closed line.
        /// </summary>
        public LineShape? DrawLine(params double[] values)
        {
            var line = new LineShape(activePage, values);
            return MakeLine(line);
        }

        public LineShape? DrawLineClosed(params double[] values)
        {
            var line = new LineShape(activePage, true, values);
            return MakeLine(line);
        }

        /// <summary>
        /// Unlike the other Make methods, this one also pushes the command and sets IsModified. It
        /// checks the line's bound against the page and returns null when the line does not fit.
        /// </summary>
        private LineShape? MakeLine(LineShape shape)
        {
            if (OutOfPage(shape.Bound)) return null;

            shape.Pen = activePen;
            shape.Fill = activeFill;
            CommandStack.Push(new AddShapeCommand(this, shape, OnShapeAdded!));
            IsModified = true;

            return shape;
        }

        /// <summary>
        /// Requires exactly one selected shape, and it must be a LineShape; otherwise a plain
        /// Exception is thrown. The point and id go to the command unchanged.
        /// </summary>
        public void BuildLine(_Point p, int id)
        {
            if (selected == null)
                throw new Exception();
            if (selected.Count != 1)
                throw new Exception();
            if (selected[0] is not LineShape line)
                throw new Exception();

            CommandStack.Push(new AddPointToLineCommand(this, line, p, id, OnShapeModified));
            IsModified = true;
        }

        /// <summary>
        /// Same preconditions as BuildLine, but IsModified is not set here.
        /// </summary>
        public void ModifyLine(_Point p, int id)
        {
            if (selected == null)
                throw new Exception();
            if (selected.Count != 1)
                throw new Exception();
            if (selected[0] is not LineShape line)
                throw new Exception();

            CommandStack.Push(new ModifyLineCommand(this, line, p, id, OnShapeModified));
        }

        /// <summary>
        /// Данное действие раземещает текст без учета входных и выходной джеков.
        /// </summary>
        /// <param name="x">Позиция по X</param>
        /// <param name="y">Позиция по Y</param>
        /// <param name="text">Текст для размещения на схеме</param>
        /// <returns>Ссылка на текстовой элемент</returns>
        /// <exception cref="ArgumentNullException"></exception>
        /// <exception cref="Exception"></exception>
        public TextShape? DrawText(double x, double y, string text)
        {
            // An empty string is rejected with ArgumentNullException as well as null.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException(nameof(text));
            if (TextMeter == null)
                throw new Exception("В DrawingEditor не задан TextMeter");

            // Fixed settings for every new text: selectable, unrotated, anchored left and top,
            // left-aligned and undecorated.
            bool seleble = true;
            int angle = 0;
            RelativeHorzAlignment bx = RelativeHorzAlignment.LeftIn;
            RelativeVertAlignment by = RelativeVertAlignment.TopIn;
            TextAlignment ta = TextAlignment.Left;
            TextDecorations td = TextDecorations.None;

            var font = activeFont;

            // The box is sized from the active font's measurement of the whole text, and the
            // bounds test uses that size.
            var size = TextMeter(text, font);

            if (OutOfPage(new Rect(x, y, size.Width, size.Height))) return null;

            if (x + size.Width > activePage.Width)
                x = activePage.Width - size.Width;
            if (y + size.Height > activePage.Height)
                y = activePage.Height - size.Height;

            var textShape = new TextShape(activePage, x, y, size.Width, size.Height, Margin.Empty)
            {
                font = activeFont,
                Pen = activePen,
                Fill = activeFill,
                text = text,
                Selectable = seleble,
                bx = bx,
                by = by,
                TextAlignment = ta,
                TextDecorations = td,
                Angle = angle
            };
            CommandStack.Push(new AddShapeCommand(this, textShape, OnShapeAdded!));

            return textShape;
        }

        /// <summary>
        /// Unlike the other Draw methods, no page-bounds check is made, so it never returns null.
        /// Begin and end points are stored as given.
        /// </summary>
        public ArcShape? DrawArc(double x, double y, double width, double height, double xStart, double yStart,
            double xEnd, double yEnd, bool isLargeArc = true, bool isFilled = false, bool isClosed = false)
        {
            var arcShape = new ArcShape(activePage)
            {
                X = x,
                Y = y,
                Pen = activePen,
                Fill = activeFill,
                EndPoint = new _Point(xEnd, yEnd),
                BeginPoint = new _Point(xStart, yStart),
                Width = width,
                Height = height,
                IsLargeArc = isLargeArc,
                IsFilled = isFilled,
                IsClosed = isClosed
            };
            CommandStack.Push(new AddShapeCommand(this, arcShape, OnShapeAdded!));

            return arcShape;
        }

        /// <summary>
        /// Pushes an add command for the grid built by MakeGrid, or returns null when that grid
        /// falls outside the page.
        /// </summary>
        public GridShape? DrawGrid(double x, double y, double width, double height, int cols, int rows)
        {
            var shape = MakeGrid(x, y, width, height, cols, rows);
            if (shape == null)
                return null;
            CommandStack.Push(new AddShapeCommand(this, shape, OnShapeAdded!));

            return shape;
        }

        /// <summary>
        /// The grid is always selectable, even though it is built by a Make method.
        /// </summary>
        public GridShape? MakeGrid(double x, double y, double width, double height, int cols, int rows)
        {
            if (OutOfPage(new Rect(x, y, width, height))) return null;

            return new GridShape(activePage, cols, rows)
            {
                X = x,
                Y = y,
                Height = height,
                Width = width,
                Pen = activePen,
                Fill = activeFill,
                Selectable = true,
            };
        }

        /// <summary>
        /// Width and height default to 0, so the bounds test checks only the top-left point.
        /// Thickness and padding default to zero-valued structs.
        /// </summary>
        public ButtonWidget? DrawButton(double x, double y, double width = 0, double height = 0,
            Shape? content = null, Thickness thickness = default, Thickness padding = default)
        {
            var shape = MakeButton(x, y, width, height, content, true, thickness, padding);
            if (shape == null)
                return null;
            CommandStack.Push(new AddShapeCommand(this, shape, OnShapeAdded!));

            return shape;
        }

        public ButtonWidget? MakeButton(double x = 0, double y = 0, double width = 0, double height = 0,
            Shape? content = null, bool selectable = false, Thickness thickness = default, Thickness padding = default)
        {
            if (OutOfPage(new Rect(x, y, width, height))) return null;

            return new ButtonWidget(activePage)
            {
                Pen = activePen,
                Fill = activeFill,
                X = x,
                Y = y,
                Width = width,
                Height = height,
                Content = content,
                Selectable = selectable,
                Thickness = thickness,
                Padding = padding
            };
        }

        /// <summary>
        /// All three arguments are required, and an empty text is rejected. The meter is passed
        /// explicitly to the command instead of using the TextMeter property.
        /// </summary>
        public void UpdateText(TextShape shape, string newText, TextMeter meter)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            if (string.IsNullOrEmpty(newText))
                throw new ArgumentNullException(nameof(newText));

            if (meter == null)
                throw new ArgumentNullException(nameof(meter));

            CommandStack.Push(new UpdateTextCommand(this, shape, newText, meter, OnTextModified));
            IsModified = true;
        }

        #endregion

        /// <summary>
        /// Does nothing when the only selected shape is a connector. An empty selection still
        /// pushes a move command.
        /// </summary>
        public void MoveSelected(double dx, double dy)
        {
            if (selected.Count == 1 && (selected[0] is ConnShape))
                return;

            CommandStack.Push(new MoveShapesCommand(this, selected, dx, dy, OnShapesMoved));
        }

        /// <summary>
        /// Requires a non-empty new point list, and the connector must already have points. Its
        /// current points list is handed to the command alongside the new one.
        /// </summary>
        public void ModifyConnector(ConnShape conn, List<_Point> pts)
        {
            if (conn == null)
                throw new ArgumentNullException(nameof(conn));
            if (pts == null || pts.Count == 0)
                throw new ArgumentNullException(nameof(pts));
            if (conn.points.Count == 0)
                throw new Exception();

            CommandStack.Push(new ResizeConnCommand(this, conn, pts, conn.points, OnConnResized));
            IsModified = true;
        }

        /// <summary>
        /// Same connector exclusion as MoveSelected. OnSelected is passed as well, so the command
        /// can report a selection change.
        /// </summary>
        public void SizeSelected(int id, double dx, double dy)
        {
            if (selected.Count == 1 && (selected[0] is ConnShape))
                return;

            CommandStack.Push(new SizeShapesCommand(this, selected, id, dx, dy, OnShapesSized, OnSelected));
        }

        /// <summary>
        /// Rotates only the given shape, wrapped in a one-item list, regardless of what is
        /// selected.
        /// </summary>
        public void RotateSelected(Shape shape, int angle)
        {
            CommandStack.Push(new RotateShapesCommand(this, new List<Shape> { shape }, angle, OnShapesRotated));
            IsModified = true;
        }

        /// <summary>
        /// alignList is cleared before the null check, so it is cleared even when the call throws.
        /// A shape on another page switches pages first, through the setter that saves the old
        /// selection.
        /// </summary>
        public void SelectShape(Shape shape)
        {
            alignList.Clear();

            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            if (!activePage.Shapes.Contains(shape))
                ActivePage = shape.Owner;

            selected.Clear();
            selected.Add(shape);
            OnSelected?.Invoke(this, new SelectEventArgs(selected));
        }

        /// <summary>
        /// Returns without change when the active page has no shapes, and unselects on an empty
        /// list. Any shape that is not on the active page throws before the selection is touched.
        /// </summary>
        public void SelectShapes(params Shape[] list)
        {
            alignList.Clear();

            if (list == null)
                throw new ArgumentNullException(nameof(list));

            if (activePage.Shapes.Count == 0) return;

            if (list.Length == 0) { Unselect(); return; }

            foreach (var shape in list)
            {
                if (!activePage.Shapes.Contains(shape))
                    throw new ArgumentException("фигуры из списка выделения нет в текущей странице");
            }

            selected.Clear();
            selected.AddRange(list);
            Sort(selected);
            OnSelected?.Invoke(this, new SelectEventArgs(selected));
        }

        /// <summary>
        /// First collects selectable top-level shapes (no parent, no group) that lie inside r. Then
        /// it drops each connector whose destination jack belongs to a jump source that was not
        /// also collected. For example, a rectangle around a connector but not its jump source
        /// selects neither.
        /// </summary>
        public void SelectShapes(Rect r)
        {
            alignList.Clear();

            List<Shape> temp = new();

            foreach (var s in activePage.Shapes)
            {
                if (s.InsideRect(r) && s.Selectable && s.Parent == null && s.Group == null)
                {
                    temp.Add(s);
                }
            }

            List<Shape> list = new();
            foreach (var s in temp)
            {
                if (s is ConnShape conn)
                {
                    if (conn.dstJack.Parent is JumpSrcShape jump)
                    {
                        if (!temp.Contains(jump))
                            continue;
                    }
                }
                list.Add(s);
            }

            selected.Clear();
            selected.AddRange(list);
            Sort(selected);
            OnSelected?.Invoke(this, new SelectEventArgs(selected));
        }

        /// <summary>
        /// Toggles one shape in the selection while tracking click order in alignList. When exactly
        /// one shape was selected, alignList is seeded with it first. For example, after
        /// SelectShape(A), SelectUpdate(B) gives selected [A,B] sorted by z-order and alignList
        /// [A,B] in click order.
        /// </summary>
        public void SelectUpdate(Shape shape)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            if (selected.Count == 1)
            {
                alignList.Clear();
                alignList.Add(selected[0]);
            }

            if (selected.Contains(shape)) selected.Remove(shape);
            else selected.Add(shape);

            if (alignList.Contains(shape)) alignList.Remove(shape);
            else alignList.Add(shape);

            Sort(selected);

            // Listeners receive alignList rather than selected, and ByOne tells them it is a
            // click-order list.
            OnSelected?.Invoke(this, new SelectEventArgs(alignList)
            {
                ByOne = alignList.Count > 0
            });
        }

        /// <summary>
        /// Throws when the shape is not on the active page, and ignores a shape that is not
        /// selected.
        /// </summary>
        public void UnselectShape(Shape shape)
        {
            alignList.Clear();

            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            if (!activePage.Shapes.Contains(shape))
                throw new ArgumentException("фигура отсутствует в текущей странице");

            if (!selected.Contains(shape))
                return;

            selected.Remove(shape);

            OnSelected?.Invoke(this, new SelectEventArgs(selected));
        }

        /// <summary>
        /// Adds only top-level, ungrouped shapes, in page order, so the list is already in z-order
        /// without calling Sort.
        /// </summary>
        public void SelectAll()
        {
            selected.Clear();
            activePage.Shapes.ForEach(s =>
            {
                if (s.Parent != null)
                {
                    return;
                }
                if (s.Group != null)
                    return;

                selected.Add(s);
            });
            OnSelected?.Invoke(this, new SelectEventArgs(selected));
        }

        public void Unselect()
        {
            alignList.Clear();

            selected.Clear();
            OnSelected?.Invoke(this, new SelectEventArgs(selected));
        }

        /// <summary>
        /// The command always targets selected[0], which the gate guarantees is the only selected
        /// shape.
        /// </summary>
        public void SetOrder(ZOrder order)
        {
            if (SetOrderCanExecute(order))
                CommandStack.Push(new OrderCommand(this, selected[0], order, OnShapeOrdered!));
        }

        /// <summary>
        /// Only a single selected shape that is not a connector can be reordered. Forward moves are
        /// allowed while its z-index is below the last index, and backward moves while its index is
        /// above 0. An unknown order value throws.
        /// </summary>
        public virtual bool SetOrderCanExecute(ZOrder order)
        {
            if (selected.Count != 1) return false;
            if (selected[0] is ConnShape) return false;
            switch (order)
            {
                case ZOrder.ToFront:
                case ZOrder.MoveFront:
                    return selected[0].GetZIndex(order) < activePage.Shapes.Count - 1;

                case ZOrder.ToBack:
                case ZOrder.MoveBack:
                    return activePage.Shapes.IndexOf(selected[0]) > 0;

                default:
                    throw new Exception("unknown ZOrder");
            }
        }

        /// <summary>
        /// Uses the click-order list when it has entries, otherwise the z-sorted selection; the
        /// last argument tells the command which one it got.
        /// </summary>
        public void SetAlignment(Alignment alignment)
        {
            if (SetAlignmentCanExecute(alignment))
            {
                CommandStack.Push(new AlignCommand(this,
                    (alignList.Any()) ? alignList : selected, alignment, OnShapesAligned!, 
                    alignList.Any()));
            }
        }

        public virtual bool SetAlignmentCanExecute(Alignment alignment) => CanSelectedAligments();

        /// <summary>
        /// Needs at least two selected shapes that are neither connectors nor jacks. For example,
        /// three selected with one connector leaves 2, which is allowed; two selected with one jack
        /// leaves 1, which is not.
        /// </summary>
        public bool CanSelectedAligments()
        {
            if (selected.Count < 2)
                return false;

            // отсеиваем линии и джеки, которые не подвергаются перестроениям
            var dlist = selected.Where(s => s is ConnShape || s is JackShape).ToList();

            return selected.Count - dlist.Count() > 1;
        }

        /// <summary>
        /// Throws for fewer than two shapes. The group is built from the live selection with the
        /// active pen and fill.
        /// </summary>
        public GroupShape GroupSelected()
        {
            if (selected.Count == 0)
                throw new Exception("нет выделенных объектов");

            if (selected.Count == 1)
                throw new Exception("нельзя объединять единственный объект");

            GroupShape gShape = new GroupShape(activePage, selected, activePen, activeFill);
            CommandStack.Push(new ToGroupCommand(this, gShape, OnShapesGrouped));
            IsModified = true;

            return gShape;
        }

        public virtual bool GroupSelectedCanExecute => selected.Count > 1;

        /// <summary>
        /// Throws when nothing is selected or the single selection is not a group. When the group's
        /// Childs is non-null, it returns a message instead of pushing; null means the ungroup
        /// command was pushed.
        /// </summary>
        public string? UngroupSelected()
        {
            if (selected.Count == 0)
                throw new Exception("нет выделенных объектов");

            if (!UngroupSelected_CanExecute)
                throw new Exception("нет групп в выделенном");

            if (selected[0] is GroupShape gShape && gShape.Childs != null)
                return "у группы есть дочернии элементы";

            CommandStack.Push(new UngroupCommand(this, selected[0] as GroupShape, OnShapesUngrouped));
            IsModified = true;

            return null;
        }

        public virtual bool UngroupSelected_CanExecute => selected.Count == 1 && (selected[0] is GroupShape);

        /// <summary>
        /// Not undoable. Turning inversion on applies it and then notifies; turning it off notifies
        /// first and then applies, so handlers still see the inverted state.
        /// </summary>
        public void SetConnectorInversion(Page page, ConnShape conn, bool value)
        {
            if (value)
            {
                drawing.SetConnectorInversion(page, conn, value);
                OnInversionOn?.Invoke(this, conn);
            }
            else
            {
                OnInversionOff?.Invoke(this, conn);
                drawing.SetConnectorInversion(page, conn, value);
            }
        }

        /// <summary>
        /// Requires exactly one selected shape that is not a jack, plus a TextMeter. The row height
        /// is a measured two-letter sample in the active font, truncated to int.
        /// </summary>
        public JackShape AddInput(string text, object data, string? historyText = null)
        {
            if (selected.Count == 0)
                throw new Exception("нет выделенного объекта");
            if (selected.Count > 1)
                throw new Exception("выделено больше одного объекта");

            if (selected[0] is JackShape)
                throw new Exception("нельзя добавить вход для джека");

            if (TextMeter == null)
                throw new Exception("В DrawingEditor не задан TextMeter");

            var shape = selected[0];
            int height = (int)TextMeter("Йу", activeFont).Height;

            var x = shape.X - JackShape.SIZE;
            // The first offset is one step when the row height fits in a step; otherwise it is the
            // next whole step above the height. For example, height 16 with step 10 gives (1+1)*10
            // = 20.
            double off = (height < GridStep) ? GridStep : (height / GridStep + 1) * GridStep;
            // With no existing inputs this becomes the drawing's grid step. Otherwise the new jack
            // goes one offset below the lowest existing jack: shape Y 100, jacks at 110 and 130,
            // and offset 20 give 50.
            off = NextFree(shape, off, shape.GetInputs());

            var jack = new JackShape(activePage)
            {
                X = x,
                Y = shape.Y + off,
                offy = off,
                Width = JackShape.SIZE,
                Height = JackShape.SIZE,
                size = JackShape.SIZE,
                side = JackSide.Input,
                Pen = shape.Pen,
                Fill = shape.Fill,
                Data = data
            };

            var textSize = TextMeter(text, jackTextFont);

            Margin margin = new(-3, -1);
            // The caption's right edge lines up with the jack's right edge, and the caption sits
            // just above the jack.
            double fx = jack.X + jack.Width - textSize.Width;
            double fy = jack.Y - textSize.Height;
            var textShape = new TextShape(activePage, fx, fy, textSize.Width, textSize.Height, margin)
            {
                font = jackTextFont!,
                Pen = activePen,
                Fill = drawing.GetFill(Colors.Transparent),
                text = text,
                Selectable = false,
                bx = RelativeHorzAlignment.RightIn,
                by = RelativeVertAlignment.TopOut
            };
            jack.AddChild(textShape);
            textShape.Parent = jack;

            CommandStack.Push(new AddJackCommand(this, jack, shape, OnJackAdded!, historyText));
            IsModified = true;

            return jack;
        }

        /// <summary>
        /// Same steps as AddInput, but the jack sits at the shape's right edge, its outputs are
        /// used for spacing, and the caption starts at the jack's X, left-aligned.
        /// </summary>
        public JackShape AddOutput(string text, object data, string? historyText = null)
        {
            if (selected.Count == 0)
                throw new Exception("нет выделенного объекта");
            if (selected.Count > 1)
                throw new Exception("выделено больше одного объекта");

            if (selected[0] is JackShape)
                throw new Exception("нельзя добавить вход для джека");

            if (TextMeter == null)
                throw new Exception("В DrawingEditor не задан TextMeter");

            var shape = selected[0];
            int height = (int)TextMeter("Йу", activeFont).Height;

            var x = shape.X + shape.Width;
            double off = (height < GridStep) ? GridStep : (height / GridStep + 1) * GridStep;
            off = NextFree(shape, off, shape.GetOutputs());

            var jack = new JackShape(activePage)
            {
                X = x,
                Y = shape.Y + off,
                offy = off,
                Width = JackShape.SIZE,
                Height = JackShape.SIZE,
                size = JackShape.SIZE,
                side = JackSide.Output,
                Pen = shape.Pen,
                Fill = shape.Fill,
                Data = data
            };

            var textSize = TextMeter(text, jackTextFont);

            Margin margin = new(3, -1);
            double fx = jack.X;
            double fy = jack.Y - textSize.Height;
            var textShape = new TextShape(activePage, fx, fy, textSize.Width, textSize.Height, margin)
            {
                font = jackTextFont!,
                Pen = activePen,
                Fill = drawing.GetFill(Colors.Transparent),
                text = text,
                Selectable = false,
                bx = RelativeHorzAlignment.LeftIn,
                by = RelativeVertAlignment.TopOut
            };
            jack.AddChild(textShape);
            textShape.Parent = jack;

            CommandStack.Push(new AddJackCommand(this, jack, shape, OnJackAdded!, historyText));
            IsModified = true;

            return jack;
        }

        /// <summary>
        /// IsModified is also set inside MakeDeleteJackCommand, so OnModified is raised twice.
        /// </summary>
        public void DeleteJack(JackShape jack, string? historyText = null)
        {
            var cmd = MakeDeleteJackCommand(jack, historyText);
            CommandStack.Push(cmd);
            IsModified = true;
        }

        /// <summary>
        /// Builds the connector with a pen chosen by type and the shared lime fill. If the source
        /// jack already has a connection, a black HubShape is attached to the new connector and
        /// handed to the command. ConnectorCreated runs before the command is built.
        /// </summary>
        protected AddConnCommand MakeConnectorCommand(JackShape src, JackShape dst, ConnectorType ctype, TargetConnector? tc)
        {
            if (src == null)
                throw new ArgumentNullException(nameof(src));
            if (dst == null)
                throw new ArgumentNullException(nameof(dst));

            var conn = new ConnShape(activePage, src, dst, tc!)
            {
                Pen = MakeConnPen(ctype),
                Fill = connectorFill,
                connectorType = ctype
            };

            HubShape? hub = null;

            if (conn.srcJack.conns != null && conn.srcJack.conns.Count >= 1)
            {
                hub = new HubShape(activePage)
                {
                    Pen = drawing.GetPen(Colors.Black,1.0,LineCap.Flat, LineCap.Flat, LineType.Solid),
                    Fill = drawing.GetFill(Colors.Black)
                };
                conn.Hub = hub;
            }

            ConnectorCreated(conn);

            return new AddConnCommand(this, conn, OnShapeAdded!, hub);
        }

        /// <summary>
        /// Both pens are black, 1 unit thick and flat-capped; the dash type only switches the line
        /// to Dash5x5.
        /// </summary>
        private Pen MakeConnPen(ConnectorType ctype)
        {
            if (ctype == ConnectorType.Dash)
                return drawing.GetPen(Colors.Black, 1.0, LineCap.Flat, LineCap.Flat, LineType.Dash5x5);
            return drawing.GetPen(Colors.Black, 1.0, LineCap.Flat, LineCap.Flat, LineType.Solid);
        }

        protected virtual void ConnectorCreated(ConnShape connector)
        {
        }

        /// <summary>
        /// Internal bridge to the protected virtual text hook. The base version throws
        /// NotImplementedException, so a subclass must override it before anything calls this.
        /// </summary>
        internal string _GetJumpDestinationText(JackShape src)
        {
            return GetJumpDestinationText(src);
        }
        protected virtual string GetJumpDestinationText(JackShape src)
        {
            throw new NotImplementedException("Необходимо реализовать в наследниках редактора");
        }

        protected void RaiseModified() =>
            OnModified?.Invoke(this, new ModifiedEventArgs(isModified));

        /// <summary>
        /// Marks the editor modified when the command is created, before it is pushed.
        /// </summary>
        protected DeleteJackCommand MakeDeleteJackCommand(JackShape jack, string? historyText = null)
        {
            IsModified = true;
            return new DeleteJackCommand(this, jack, OnJackDeleted, historyText);
        }

        /// <summary>
        /// Changes the existing active Font instance in place, without resolving a new one through
        /// the drawing and without raising an event.
        /// </summary>
        internal void SetActiveFont(double fontSize, string fontFamily)
        {
            activeFont.Size = fontSize;
            activeFont.Face = fontFamily;
        }

        /// <summary>
        /// Orders by index in the active page's Shapes list. A shape not on that page gets index -1
        /// and sorts first.
        /// </summary>
        internal void Sort(List<Shape> selected)
        {
            selected.Sort((s1, s2) => activePage.Shapes.IndexOf(s1).CompareTo(activePage.Shapes.IndexOf(s2)));
        }

        /// <summary>
        /// True unless r lies within the page rectangle anchored at (0,0).
        /// </summary>
        private bool OutOfPage(Rect r) =>
            !Rect.Inside(new Rect(0, 0, activePage.Width, activePage.Height), r);

        /// <summary>
        /// Returns the drawing's grid step when there are no jacks. Otherwise it returns the
        /// largest jack Y, made relative to the parent's Y, plus off.
        /// </summary>
        private double NextFree(Shape parent, double off, IEnumerable<JackShape> jacks)
        {
            if (jacks == null || jacks.Count() == 0) return drawing.GridStep;

            double maxOffY = 0;
            foreach (var j in jacks)
            {
                if (maxOffY < j.Y) maxOffY = j.Y;
            }
            return maxOffY - parent.Y + off;
        }

        #region Перемещение и изменение размера с ограничением границ

        /// <summary>
        /// Each selected shape gets the chance to adjust the same ref values in turn, so later
        /// shapes see earlier shapes' adjustments.
        /// </summary>
        public void CheckBorders(ref double dx, ref double dy, ref double rx, ref double ry)
        {
            CheckBordersList(selected, ref dx, ref dy, ref rx, ref ry);
        }

        public void CheckBordersList(IEnumerable<Shape> list, ref double dx, ref double dy, ref double rx, ref double ry)
        {
            if (list is null)
                return;

            foreach (var shape in list)
                shape.CheckBorders(ref dx, ref dy, ref rx, ref ry, TextMeter);

        }
        #endregion

        #region Рефлексия
        /// <summary>
        /// Pastes the fragment's first deep-list shape to the active page, adds the pasted shapes
        /// to the page, appends selList to the selection without sorting, and raises OnPasted
        /// directly. Nothing is pushed onto the command stack here.
        /// </summary>
        public void PullShapeFragment(PageFragment takeFrag, Shape selShape)
        {
            CreatePasteFragmentCommand(takeFrag);
            takeFrag.deepList[0].PasteTo(ActivePage);
            ActivePage.Shapes.AddRange(takeFrag.pastList);
            selected.AddRange(takeFrag.selList);
            OnPasted?.Invoke(this, new PasteEventArgs(takeFrag, new List<Shape> { selShape }, true));
        }
        /// <summary>
        /// Pushes a command that swaps oldShape for the fragment's shapes, labelled with
        /// objectName.
        /// </summary>
        public void PullShapeCommand(Shape oldShape, PageFragment newShapeFragment, string objectName)
        {
            CommandStack.Push(new ChangeShapeCommand(this, objectName, oldShape, newShapeFragment, OnShapeChanged));
        }
        /// <summary>
        /// Only raises OnConnDeleted; no command is pushed and the modified flag is unchanged.
        /// </summary>
        public void DoDeletedConn(ConnShape conn)
        {
            OnConnDeleted?.Invoke(this, conn);
        }
        #endregion
    }
}

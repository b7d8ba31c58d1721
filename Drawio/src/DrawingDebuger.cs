/*
 * Attaches and clears per-shape debug state while a drawing is stepped through. UpdateShape
 * creates or refreshes a shape's DebugInfo and raises OnDebugShapeChanged. Page switches go
 * through ActivePageChanging and ActivePageChanged, which clear the old page's debug info and keep
 * the editor's active page in step with the debugger's own. Start, Stop and Step are hooks for
 * derived debuggers, and Close clears every page.
 */
using System;

namespace Drawio
{
    /// <summary>
    /// Per-shape debug state; a shape carries it from UpdateShape until its page is next cleared.
    /// </summary>
    public class DebugInfo
    {
        /// <summary>
        /// Отображаемое значение
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Фигура находится под фокусом (текущая фигура, была достигнута по ходу выполнения программы)
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// TreeView элемент отражающий место прибытия данных 
        /// </summary>
        public Object TVDst { get; set; }

        /// <summary>
        /// TreeView элемент отражающий место отправления данных
        /// </summary>
        public Object TVSrc { get; set; }
        public Object SafeStroke { get; set; }
        public Object SafeFill { get; set; }
        public Object SafeForeground { get; set; }
        public Object Custom { get; set; }
    }

    public class DrawingDebuger
    {
        readonly DrawingEditor _editor;
        readonly Drawing _drawing;
        Page _activePage;
        Shape _selectedShape;

        public event EventHandler<Page> OnActivePageChanging;
        public event EventHandler<Page> OnActivePageChanged;
        public event EventHandler<Shape> OnSelectedShapeChanged;
        public event EventHandler<Shape> OnDebugShapeChanged;

        public Drawing Drawing => _drawing;
        public virtual Shape SelectedShape {
            get => _selectedShape;
            set {
                _selectedShape = value;

                // Selecting a shape on another page first switches to its Owner page, so
                // OnSelectedShapeChanged arrives after the page events. Assigning null stores it
                // but raises nothing.
                if (_selectedShape != null)
                {
                    if (!_activePage.Shapes.Contains(_selectedShape))
                    {
                        ActivePageChanging();
                        _editor.ActivePage = _selectedShape.Owner;
                        ActivePageChanged(_selectedShape.Owner);
                    }

                    OnSelectedShapeChanged?.Invoke(this, _selectedShape);
                }
            }
        }

        public DrawingDebuger (DrawingEditor editor, Drawing drawing, Page activePage)
        {
            _editor = editor ?? throw new ArgumentNullException(nameof(editor));
            _drawing = drawing ?? throw new ArgumentNullException(nameof(drawing));
            _activePage = activePage ?? throw new ArgumentNullException(nameof(activePage));
        }

        public Page ActivePage {
            get => _activePage;
            set {
                ActivePageChanging();
                _editor.ActivePage = value;
                ActivePageChanged(value);
            }
        }

        /// <summary>
        /// The changing event fires before clearing, so its handlers still see the old page's debug
        /// info.
        /// </summary>
        public virtual void ActivePageChanging()
        {
            OnActivePageChanging?.Invoke(this, _activePage);
            ClearPage(_activePage);
        }

        public virtual void ActivePageChanged(Page page)
        {
            _activePage = page;
            OnActivePageChanged?.Invoke(this, _activePage);
        }

        public virtual  void Start()
        {
            // A run starts with nothing selected in the editor.
            _editor.Unselect();
        }

        public virtual void Stop()
        {
        }

        /// <summary>
        /// Закрытие документа: удаляется отладочная информация со всех страниц.
        /// </summary>
        public virtual void Close()
        {
            // Clears debug info on all pages, including ones that are not active.
            foreach (var page in _drawing.Pages)
            {
                ClearPage(page);
            }
        }

        /// <summary>
        /// Шаг интерпретатора, позволяющий пошагово выполнить алгоритмы.
        /// </summary>
        public virtual void Step()
        {
        }

        public virtual bool StepCanExecute => true;

        public void UpdateShape(Shape shape, bool isActive, Object custom = null)
        {
            UpdateShape(shape, null, isActive, custom);
        }

        public void UpdateShape(Shape shape, string value, bool isActive, Object custom = null)
        {
            if (shape == null)
                throw new ArgumentNullException(nameof(shape));

            // DebugInfo is created on the first update. Later updates overwrite Value, IsActive
            // and Custom but leave TVDst, TVSrc, SafeStroke, SafeFill and SafeForeground as they
            // were set.
            if (shape.DebugInfo == null)
                shape.DebugInfo = new DebugInfo();

            shape.DebugInfo.Value = value;
            shape.DebugInfo.IsActive = isActive;
            shape.DebugInfo.Custom = custom;

            OnDebugShapeChanged?.Invoke(this, shape);
        }

        void ClearPage (Page page)
        {
            // Drops DebugInfo from every shape of the page; shapes without it are left as they
            // are.
            foreach (var shape in page.Shapes)
            {
                if (shape.DebugInfo != null)
                {
                    shape.DebugInfo = null;
                }
            }
        }

        /// <summary>
        /// Восстановление текущей страницы
        /// </summary>
        public void RestoreActivePage()
        {
            // Raises both page events for the same page, so handlers can redraw it with debug info
            // removed, without changing the editor's active page.
            OnActivePageChanging?.Invoke(this, _activePage);
            ClearPage(_activePage);
            OnActivePageChanged?.Invoke(this, _activePage);
        }
    }
}

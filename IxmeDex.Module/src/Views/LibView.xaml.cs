/*
 * Library panel that implements IView, taking its title from the localized strings and giving
 * itself as the body. Its key and mouse handlers rename the book and the stencils through the view
 * model, and drag a stencil out of the list. A rename pushes the TextBox text into its binding
 * first and only then asks the view model to rename, so the new text is in place when the rename
 * runs. A drag starts only after the pointer, measured from dragStart (set on mouse down), has
 * moved past the system drag distance.
 */
using IxmeDex.Culture;
using IxmeDex.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxmeDex.Views
{
    /// <summary>
    /// Логика взаимодействия для LibView.xaml
    /// </summary>
    public partial class LibView : UserControl, IView
    {
        /// <summary>
        /// Точка нажатия мыши, от которой отсчитывается начало перетаскивания шаблона
        /// </summary>
        private Point dragStart;

        public LibView()
        {
            InitializeComponent();
        }

        public string Title => Strings.LibraryTitleWindow;

        public object Body => this;

        public bool Visible { get; set; } = true;

        /// <summary>
        /// Enter переименовывает книгу, Escape отменяет переименование
        /// </summary>
        private void BookName_KeyDown(object sender, KeyEventArgs e)
        {
            // When the DataContext is not a LibraryViewModel, the handler ignores every key, Enter
            // and Escape included.
            if (DataContext is not LibraryViewModel viewModel)
                return;
            if (e.Key == Key.Enter)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                // The explicit UpdateSource just above has to come first, so the text typed so far
                // reaches the bound property before RenameBook runs.
                viewModel.RenameBook();
            }
            else if (e.Key == Key.Escape)
            {
                // No UpdateSource is called on this path, so the typed text is not written to the
                // bound property.
                viewModel.SetBookNameEditMode(false);
            }
        }

        /// <summary>
        /// Двойной щелчок по названию шаблона включает его переименование
        /// </summary>
        private void StencilTitle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click (ClickCount 1) does nothing, and so does a double click on an element
            // whose DataContext is not a StencilData.
            if (e.ClickCount == 2 && ((FrameworkElement)sender).DataContext is StencilData stencil)
            {
                stencil.SetTitleEditMode(true);
            }
        }

        /// <summary>
        /// Enter переименовывает выбранный шаблон, Escape отменяет переименование
        /// </summary>
        private void StencilTitle_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter renames through the selected book, not through the stencil under the sender,
            // and does nothing when either the DataContext or SelectedBook is null.
            if (e.Key == Key.Enter)
            {
                ((TextBox)sender).GetBindingExpression(TextBox.TextProperty).UpdateSource();
                (DataContext as LibraryViewModel)?.SelectedBook?.RenameStencil();
            }
            else if (e.Key == Key.Escape && ((FrameworkElement)sender).DataContext is StencilData stencil)
            {
                stencil.SetTitleEditMode(false);
            }
        }

        private void Stencils_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GetPosition(null) measures from the window root, the same reference the move handler
            // uses, so the two points can be subtracted.
            dragStart = e.GetPosition(null);
        }

        /// <summary>
        /// Перетаскивание шаблона на страницу: данные - StencilData, их принимает DocView
        /// </summary>
        private void Stencils_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                return;
            Vector move = e.GetPosition(null) - dragStart;
            // The drag waits until the move reaches the minimum on at least one axis. With a
            // minimum of 4 on both axes, a move of (3, 1) returns here, while (5, 0) goes on to
            // start the drag.
            if (System.Math.Abs(move.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(move.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            // A drag starts only for a stencil whose IsStencilNameFixed is true; any other element
            // under the pointer starts nothing.
            if ((e.OriginalSource as FrameworkElement)?.DataContext is StencilData stencil && stencil.IsStencilNameFixed)
            {
                // DoDragDrop returns only when the drop ends, and it offers Copy as the only
                // effect.
                DragDrop.DoDragDrop((DependencyObject)sender, new DataObject(typeof(StencilData), stencil), DragDropEffects.Copy);
            }
        }
    }
}

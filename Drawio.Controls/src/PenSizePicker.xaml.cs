/*
 * Drop-down picker that lists pen widths 0 to 10 as sample lines and keeps ActiveSize in step with
 * a DrawingEditor. Assigning Editor fills Lines, reads the active pen's thickness and subscribes
 * to the selection and active-pen events, which refresh ActiveSize. Opening the popup highlights
 * the matching row. Clicking a row closes the popup and asks the editor to apply that width, and
 * CurrentCommand reapplies the shown width.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Drawio
{
    public partial class PenSizePicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private DrawingEditor _editor;
        private double activeSize;
        private Line selectedLine = null;
        private ICommand currentCommand;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Each width becomes one sample Line in Lines, so a width not in this list, such as 2.5 or
        /// 12, has no row to highlight.
        /// </summary>
        List<double> widths = new List<double>() { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };

        public ObservableCollection<Line> Lines { get; set; } = new ObservableCollection<Line>();

        public PenSizePicker()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        public DrawingEditor Editor {
            get {
                return _editor;
            }
            set {
                // Detach from the old editor first so it no longer updates this control.
                if (_editor != null)
                {
                    _editor.OnSelected -= _editor_OnSelected;
                    _editor.OnActivePenChanged -= _editor_OnActivePenChange;
                }

                _editor = value;

                if (_editor != null)
                {
                    foreach (var l in widths)
                    {
                        this.Lines.Add(new Line() { StrokeThickness = l });
                    }

                    // Seed the shown width before subscribing, so it is right before any event
                    // fires.
                    this.ActiveSize = _editor.ActivePen.Thickness;

                    _editor.OnSelected += _editor_OnSelected;
                    _editor.OnActivePenChanged += _editor_OnActivePenChange;
                }
            }
        }

        public double ActiveSize {
            get {
                return activeSize;
            }
            set {
                activeSize = value;
                this.OnPropertyChanged("ActiveSize");
            }
        }

        public Line SelectedLine {
            get {
                return selectedLine;
            }
            set {
                selectedLine = value;
                this.OnPropertyChanged("SelectedLine");
            }
        }

        private void _editor_OnSelected(object sender, EventArgs e)
        {
            // The first selected shape that has a pen wins, else the active pen is used: selecting
            // a pen-less shape and a 4-wide shape shows 4.
            var shape = _editor.selected.Where(s => s.Pen != null).FirstOrDefault();

            if (shape == null)
            {
                this.ActiveSize = _editor.ActivePen.Thickness;
            }
            else
            {
                this.ActiveSize = shape.Pen.Thickness;
            }
        }

        private void _editor_OnActivePenChange(object sender, EventArgs e)
        {
            this.ActiveSize = _editor.ActivePen.Thickness;
        }

        private void popup_Opened(object sender, EventArgs e)
        {
            // With no selection the active pen's row is highlighted, and FirstOrDefault leaves
            // SelectedLine null when no row has exactly that width.
            if (_editor.selected.Count == 0)
            {
                var size = _editor.ActivePen.Thickness;
                this.SelectedLine = this.Lines.Where(b => b.StrokeThickness.Equals(size)).FirstOrDefault();
                return;
            }

            // Only the first selected shape counts here, and if it has no pen, SelectedLine keeps
            // its previous row.
            var pen = _editor.selected[0].Pen;
            if(pen != null)
            {
                var size = pen.Thickness;
                this.SelectedLine = this.Lines.Where(b => b.StrokeThickness.Equals(size)).FirstOrDefault();
            }
        }

        private void popup_Closed(object sender, EventArgs e)
        {

        }

        private void Bd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Relies on each row being a Border whose Child is a ContentPresenter holding the
            // Line.
            var line = ((sender as System.Windows.Controls.Border).Child as System.Windows.Controls.ContentPresenter).Content as Line;
            this.popup.IsOpen = false;
            // The width is shown at once, before the editor call, and both callbacks copy any
            // width they receive into ActiveSize.
            this.ActiveSize = line.StrokeThickness;

            _editor.ChangePenThickness(line.StrokeThickness, (double w) => {
                this.ActiveSize = w;
            }, (double w) => {
                this.ActiveSize = w;
            });
        }

        public ICommand CurrentCommand {
            get {
                // Built once on first access. CanExecute is false without an editor, because the
                // null-conditional yields null and null > 0 is false, and it is also false for an
                // empty selection.
                if (currentCommand == null)
                    currentCommand = new RelayCommand(p => {
                        this.Editor.ChangePenThickness(this.activeSize, null, null);
                    }, p => this.Editor?.selected.Count > 0);
                return currentCommand;
            }
        }
    }
}

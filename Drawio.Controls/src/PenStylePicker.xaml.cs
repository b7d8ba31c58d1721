/*
 * Drop-down picker for the pen's dash pattern that works like the width picker but with LineType
 * values instead of numbers. Rows in Lines carry the dash arrays from styles.
 * LineStyleToCollection and LineToLineStyle convert between LineType and those arrays, and rows
 * are picked by indexing Lines with the enum's integer value. Editor events refresh
 * ActiveLineStyle from the first selected shape with a pen or from the active pen. A row click
 * closes the popup and asks the editor to change the style, while CurrentCommand reapplies the
 * highlighted row's style.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Drawio
{
    public partial class PenStylePicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private DrawingEditor _editor;
        private DoubleCollection activeLineStyle;
        private Line selectedLine = null;
        private ICommand currentCommand;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        /// <summary>
        /// Order matters: entry i must describe the LineType whose integer value is i, because
        /// Lines[(int)lineType] picks rows by position. Entry 0 is null, so the solid row has no
        /// dash array.
        /// </summary>
        private readonly List<DoubleCollection> styles = new List<DoubleCollection>()
        {
            null,
            new DoubleCollection(LineTypeCollections.Dash5x5),
            new DoubleCollection(LineTypeCollections.Dash3x3),
            new DoubleCollection(LineTypeCollections.DashDot)
        };

        public ObservableCollection<Line> Lines { get; set; } = new ObservableCollection<Line>();

        public PenStylePicker()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        public DrawingEditor Editor {
            get {
                return _editor;
            }
            set {
                if (_editor != null)
                {
                    _editor.OnSelected -= _editor_OnSelected;
                    _editor.OnActivePenChanged -= _editor_OnActivePenChange;
                }

                _editor = value;

                if(_editor != null)
                {
                    foreach (var l in styles)
                    {
                        this.Lines.Add(new Line() { StrokeDashArray = l });
                    }

                    // Both are seeded from the active pen before subscribing; a LineType past the
                    // four rows makes the indexer throw ArgumentOutOfRangeException.
                    this.ActiveLineStyle = LineStyleToCollection(_editor.ActivePen.LineType);
                    this.SelectedLine = Lines[(int)_editor.ActivePen.LineType];
                    
                    _editor.OnSelected += _editor_OnSelected;
                    _editor.OnActivePenChanged += _editor_OnActivePenChange;
                }
            }
        }

        /// <summary>
        /// Reports whatever CurrentCommand's CanExecute returns, which is the editor's
        /// CanChangePenStyle. Assigning it ignores the value and only raises a change notice for
        /// ActiveLineStyle.
        /// </summary>
        public bool CanOpenPalette {
            get {
                return CurrentCommand.CanExecute(null);
            }
            set {
                this.OnPropertyChanged("ActiveLineStyle");
            }
        }
        public DoubleCollection ActiveLineStyle {
            get {
                return activeLineStyle;
            }
            set {
                activeLineStyle = value;
                this.OnPropertyChanged("ActiveLineStyle");
            }
        }

        /// <summary>
        /// The list binds this one-way. It is set to the active pen's row with the editor, when the
        /// popup opens and by Bd_MouseDown, and CurrentCommand reapplies this row's style.
        /// </summary>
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
            // The first selected shape that has a pen wins, else the active pen is used: a
            // pen-less shape followed by a DashDot shape shows DashDot.
            var shape = _editor.selected.Where(s => s.Pen != null).FirstOrDefault();

            if (shape == null)
            {
                this.ActiveLineStyle = LineStyleToCollection(_editor.ActivePen.LineType);
            }
            else
            {
                this.ActiveLineStyle = LineStyleToCollection(shape.Pen.LineType);
            }
        }

        private void _editor_OnActivePenChange(object sender, EventArgs e)
        {
            this.ActiveLineStyle = LineStyleToCollection(_editor.ActivePen.LineType);
        }

        private void popup_Opened(object sender, EventArgs e)
        {
            // With no selection the active pen's row is highlighted. Otherwise only the first
            // selected shape counts, and if it lacks a pen, SelectedLine keeps its previous row.
            if (_editor.selected.Count == 0)
            {
                var style = _editor.ActivePen.LineType;
                this.SelectedLine = Lines[(int)style];
                return;
            }

            var pen = _editor.selected[0].Pen;
            if(pen != null)
            {
                this.SelectedLine = Lines[(int)pen.LineType];
            }
        }

        private void popup_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Hands out the shared instances from styles rather than copies, so LineToLineStyle can
        /// recognise them. Solid and any unlisted value give null, drawn solid.
        /// </summary>
        private DoubleCollection LineStyleToCollection(LineType style)
        {
            switch(style)
            {
                case LineType.Solid:
                    return null;
                case LineType.Dash5x5:
                    return styles[1];
                case LineType.Dash3x3:
                    return styles[2];
                case LineType.DashDot:
                    return styles[3];
            }

            return null;
        }
        /// <summary>
        /// A null array means Solid, and any other array is matched by reference against styles. An
        /// array with equal values but a different instance reaches the throw.
        /// </summary>
        private LineType LineToLineStyle(Line line)
        {
            if(line.StrokeDashArray == null)
            {
                return LineType.Solid;
            }

            if(line.StrokeDashArray == styles[1])
            {
                return LineType.Dash5x5;
            }

            if(line.StrokeDashArray == styles[2])
            {
                return LineType.Dash3x3;
            }

            if(line.StrokeDashArray == styles[3])
            {
                return LineType.DashDot;
            }
            throw new Exception();
        }

        private void Bd_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Assumes each row is a Border whose Child is a ContentPresenter holding the Line. The
            // clicked row becomes SelectedLine, so CurrentCommand later reapplies it.
            var line = ((sender as System.Windows.Controls.Border).Child as System.Windows.Controls.ContentPresenter).Content as Line;
            this.SelectedLine = line;
            var style = LineToLineStyle(line);
            this.popup.IsOpen = false;
            ActiveLineStyle = LineStyleToCollection(style);

            // The callback maps whatever LineType it receives back to the shared array, so
            // ActiveLineStyle follows the style the editor reports.
            _editor.ChangePenStyle(style, s =>
            {
                ActiveLineStyle = LineStyleToCollection(s);
            });
        }

        public ICommand CurrentCommand {
            get {
                // Created once on first access. Executing maps SelectedLine to a LineType, so it
                // needs SelectedLine set, as the Editor setter does. CanExecute reads Editor
                // without a null check, so Editor must already be assigned.
                if (currentCommand == null)
                    currentCommand = new RelayCommand(p => {
                        this.Editor.ChangePenStyle(LineToLineStyle(this.SelectedLine), null);
                    }, p => this.Editor.CanChangePenStyle());
                return currentCommand;
            }
        }
    }
}

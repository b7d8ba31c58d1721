/*
 * Step control that moves the pen thickness up or down by one, within 1 to 25, and keeps Thickness
 * in step with a DrawingEditor. Assigning Editor subscribes to the selection and active-pen events
 * and seeds Thickness from the active pen. Selection changes disable the control when the first
 * selected shape has no pen, and otherwise show that shape's thickness or the active pen's. Each
 * click changes Thickness, then sends the new value to the editor.
 */
using Drawio.Media;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Drawio
{
    public partial class PenThiknessPicker : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These bounds are checked before a step rather than clamped to, so a value from the
        /// editor outside 1 to 25 is still stepped by whole units from where it is.
        /// </summary>
        private const double MIN = 1;
        private const double MAX = 25;
        private DrawingEditor _editor;
        private double thickness;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }

        public PenThiknessPicker()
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

                if (_editor != null)
                {
                    _editor.OnSelected += _editor_OnSelected;
                    _editor.OnActivePenChanged += _editor_OnActivePenChange;
                    this.Thickness = _editor.ActivePen.Thickness;
                }
            }
        }

        public double Thickness {
            get {
                return thickness;
            }
            set {
                thickness = value;
                this.OnPropertyChanged("Thickness");
            }
        }

        private void _editor_OnSelected(object sender, EventArgs e)
        {
            // Enabled unless the first selected shape has no pen, so an empty selection stays
            // enabled and shows the active pen's thickness.
            if(_editor.selected.Count == 0)
            {
                this.IsEnabled = true;
            }
            else if(_editor.selected[0].Pen == null)
            {
                this.IsEnabled = false;
            }
            else
            {
                this.IsEnabled = true;
            }

            // A disabled control keeps its last Thickness, since nothing is read from a pen-less
            // shape.
            if (this.IsEnabled)
            {
                if (_editor.selected.Count == 0)
                {
                    this.Thickness = _editor.ActivePen.Thickness;
                    return;
                }

                var shape = _editor.selected[0];
               
                if(shape.Pen != null)
                {
                    this.Thickness = shape.Pen.Thickness;
                }
            }
        }

        private void _editor_OnActivePenChange(object sender, EventArgs e)
        {
            this.Thickness = _editor.ActivePen.Thickness;
        }



        /// <summary>
        /// At 24 a click sets 25 and sends it, and at 25 the click is ignored. A thickness of 30
        /// taken from a shape cannot go up but steps down to 29.
        /// </summary>
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            if (thickness >= MAX)
                return;

            this.Thickness++;
            _editor.ChangePenThickness(thickness, null, null);
        }

        /// <summary>
        /// 2 steps to 1, and further clicks are ignored, while 1.5 passes the check and steps to
        /// 0.5.
        /// </summary>
        private void Down_Click(object sender, RoutedEventArgs e)
        {
            if (thickness <= MIN)
                return;

            this.Thickness--;
            _editor.ChangePenThickness(thickness, null, null);
        }
    }
}

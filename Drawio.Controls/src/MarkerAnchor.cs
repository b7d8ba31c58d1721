/*
 * Holds the state of one marker point tied to a master Shape: its position, size, cursor, style,
 * action and visibility, plus the element that displays it.
 */
using System.Windows;
using System.Windows.Input;

namespace Drawio
{
    internal class MarkerAnchor
    {
        /// <summary>
        /// Starts as true, but the constructor always overwrites it with its isEnabled argument,
        /// which itself defaults to true.
        /// </summary>
        public bool IsEnabled = true;

        /// <summary>
        /// The Shape object being marked (MasterShape)
        /// </summary>
        public MarkerAnchor(Shape master, int id, 
            double x, double y, int size, 
            Cursor cursor,
            MarkerStyle mstyle, MarkerAction mtype, bool isVisible = true, bool isEnabled = true) {
            Master = master;
            Id = id;
            X = x;
            Y = y;
            Size = size;
            Cursor = cursor;
            MType = mtype;
            MStyle = mstyle;
            IsVisible = isVisible;
            IsEnabled = isEnabled;
        }

        public Shape Master { get; set; }
        public int Id { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public int Size { get; set; }
        public Cursor Cursor { get; set; }
        public MarkerStyle MStyle { get; set; }
        public MarkerAction MType { get; set; }
        public bool IsVisible { get; set; }
        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public FrameworkElement GuiShape { get; set; }
    }
}

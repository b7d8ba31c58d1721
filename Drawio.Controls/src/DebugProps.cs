/*
 * Groups public colours, font settings and spacing values for debug drawing, as plain mutable
 * fields that callers read or overwrite.
 */
using System.Windows;
using System.Windows.Media;

namespace Drawio
{
    public class DebugProps
    {
        public Brush Stroke = Brushes.Red;
        public Brush Fill = Brushes.Red;
        public Brush TvForeground = Brushes.White;
        public FontWeight TvFontWeight = FontWeights.Bold;
        public double TvFontSize = 10;
        /// <summary>
        /// Thickness takes left, top, right, bottom, so this gives 2 pixels of horizontal padding
        /// and none vertically.
        /// </summary>
        public System.Windows.Thickness TvPadding = new System.Windows.Thickness(2, 0, 2, 0);
        public Brush TvBackground = Brushes.Red;
        public System.Windows.Thickness TvBorderThickness = new System.Windows.Thickness(0);
        public Brush TvBorderBrush = Brushes.Transparent;
    }
}

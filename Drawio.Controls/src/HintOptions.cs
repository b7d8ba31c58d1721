/*
 * Holds the default styling for a hint box: a black 2-unit border on a yellow background, 5 units
 * of padding, and bold black text at size 14.
 */
using System.Windows;
using System.Windows.Media;

namespace Drawio
{
    public class HintOptions
    {
        public Brush BorderBrush { get; set; } = Brushes.Black;
        public int BorderThickness { get; set; } = 2;
        public Brush BorderBackground { get; set; } = Brushes.Yellow;
        public int Padding { get; set; } = 5;
        public Brush TextForeground { get; set; } = Brushes.Black;
        public double TextSize { get; set; } = 14;
        public FontWeight TextWeight { get; set; } = FontWeights.Bold;
    }
}

/*
 * Pairs a display title with a dash pattern and line type.
 */
using System.Windows.Media;

namespace Drawio
{
    public class StyleView
    {
        public string Title { get; set; }
        public DoubleCollection DashArray { get; set; }
        public Drawio.Media.LineType LineType { get; set; }
    }
}

using System.Windows;

namespace Drawio
{
    /// <summary>
    /// Pairs a marked shape with the element that draws its frame; Gui is unset until assigned.
    /// </summary>
    internal class MarkerFrame
    {
        public MarkerFrame(Shape master) {
            Master = master;
        }
        /// <summary>
        /// The gui shape object that displays the frame
        /// </summary>
        public FrameworkElement Gui { get; set; }

        /// <summary>
        /// The Shape object being marked (MasterShape)
        /// </summary>
        public Shape Master { get; }
    }
}

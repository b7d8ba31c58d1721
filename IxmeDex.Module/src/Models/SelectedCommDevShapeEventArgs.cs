using Drawio;

namespace IxmeDex.Models
{
    /// <summary>
    /// Selected CommDev Drawio Shape Object Custom EventArgs
    /// </summary>
    public class SelectedCommDevShapeEventArgs : System.EventArgs
    {
        /// <summary>
        /// The shape is stored as given, with no null check, so handlers receive exactly what the
        /// sender picked.
        /// </summary>
        public SelectedCommDevShapeEventArgs(Shape selectedShape)
        {
            SelectedShape = selectedShape;
        }

        public Shape SelectedShape { get; }
    }
}

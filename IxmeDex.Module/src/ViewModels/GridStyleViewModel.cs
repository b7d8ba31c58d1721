/*
 * One grid-style choice: a display name and the Drawio GridStyle it selects.
 */
using Drawio;

namespace IxmeDex.ViewModels
{
    public class GridStyleViewModel
    {
        public string GridName { get; set; }
        public GridStyle Type { get; set; }
    }
}

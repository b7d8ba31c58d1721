/*
 * Pairs a display title with a line thickness value.
 */
namespace Drawio
{
    public class ThickView
    {
        public string Title { get;set; }
        public double Thick { get;set; }
    }
}

/*
 * Stores a mutable x and y pair of doubles, plus a shared instance with both zero.
 */
namespace Drawio.Shapes
{
    public struct Margin
    {
        public double x;
        public double y;

        public Margin(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public static Margin Empty = new Margin(0, 0);
    }
}

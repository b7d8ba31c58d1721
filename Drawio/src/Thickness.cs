/*
 * Four edge lengths in one value. Empty returns all zeros and Default returns all ones, each as a
 * new value per read.
 */
namespace Drawio
{
	public struct Thickness
	{
		public static Thickness Empty
		{
			get { return new Thickness(0.0); }
		}

		public static Thickness Default
		{
			get { return new Thickness(1.0); }
		}

		public double Left;
		public double Top;
		public double Right;
		public double Bottom;

		public Thickness(double uniformLength)
		{
			Left = Top = Right = Bottom = uniformLength;
		}
		
		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}
	}
}

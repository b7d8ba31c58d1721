using System;

namespace Drawio
{
	/// <summary>
	/// Прямоугольник: левый верхний угол (X, Y), ширина и высота.
	/// </summary>
	public struct Rect
	{
		/// <summary>
		/// Пустой прямоугольник (0, 0, 0, 0) - так же выглядит и new Rect().
		/// </summary>
		public static Rect NullRect
		{
			get { return new Rect(); }
		}

		public Rect(double x, double y, double width, double height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		public double Left => X;
		public double Top => Y;
		public double Right => X + Width;
		public double Bottom => Y + Height;
		public double CenterX => X + Width / 2;
		public double CenterY => Y + Height / 2;

		/// <summary>
		/// True, если inner целиком лежит в outer (границы включаются).
		/// </summary>
		public static bool Inside(Rect outer, Rect inner)
		{
			return inner.Left >= outer.Left && inner.Top >= outer.Top &&
				inner.Right <= outer.Right && inner.Bottom <= outer.Bottom;
		}

		/// <summary>
		/// Прямоугольник по двум углам (x1, y1) и (x2, y2) в любом порядке. При square - квадрат
		/// со стороной по большему из размеров, отложенный от угла (x1, y1) в сторону (x2, y2).
		/// </summary>
		public static Rect Normalize(double x1, double y1, double x2, double y2, bool square)
		{
			double width = Math.Abs(x2 - x1);
			double height = Math.Abs(y2 - y1);
			if (square)
				width = height = Math.Max(width, height);
			double x = x2 < x1 ? x1 - width : x1;
			double y = y2 < y1 ? y1 - height : y1;
			return new Rect(x, y, width, height);
		}

		public static bool operator ==(Rect r1, Rect r2)
		{
			return r1.X == r2.X && r1.Y == r2.Y && r1.Width == r2.Width && r1.Height == r2.Height;
		}

		public static bool operator !=(Rect r1, Rect r2)
		{
			return !(r1 == r2);
		}

		public override bool Equals(object obj)
		{
			return obj is Rect r && this == r;
		}

		public override int GetHashCode()
		{
			return HashCode.Combine(X, Y, Width, Height);
		}
	}
}

/*
 * Mutable point whose constructors round both coordinates to 3 decimals, for example 1.23456
 * becomes 1.235. Offset does not round, and Arrange rounds each coordinate up in place, so 1.235
 * becomes 2. Eq compares exactly.
 */
using System;

namespace Drawio
{
	public class _Point
	{
		/// <summary>
		/// The same instance is returned on every read.
		/// </summary>
		public static _Point Empty { get; } = new _Point(0, 0);

		public _Point()
		{ }

		public _Point(double x, double y)
		{
			this.x = Math.Round(x, 3);
			this.y = Math.Round(y, 3);
		}

		public _Point(_Point p)
		{
			x = Math.Round(p.x, 3);
			y = Math.Round(p.y, 3);
		}

		public _Point Arrange()
		{
			x = Math.Ceiling(x);
			y = Math.Ceiling(y);
			return this;
		}

		public void Offset(double dx, double dy) 
		{
			x += dx;
			y += dy;
		}

		public void Offset(_Point p)
		{
			if(p != null)
			{
				x += p.x;
				y += p.y;
			}
		}

		public bool Eq(_Point p)
		{
			if(p == null)
				return false;
			return x == p.x && y == p.y;
		}

		public bool Eq(double ax, double ay)
		{
			return x == ax && y == ay;
		}

		public double x;
		public double y;
	}
}

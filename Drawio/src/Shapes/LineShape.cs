/*
 * A line or polyline is stored as a list of points plus a closed flag. After the points change,
 * Update recomputes X, Y, Width and Height from them and re-initialises the pins, so the bound
 * follows the points. Add extends an end, Remove deletes a vertex or reopens a closed line, and
 * Change moves one vertex while allowing for rotation. Handle ids 0–7 (corners and edge midpoints,
 * as labelled in SizeFromBound) scale the points against the opposite side, both when the line
 * itself is resized and when a containing group is.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
	/// <summary>
	/// Линия и ломаная
	/// </summary>
	[DataContract]
	public sealed class LineShape : Shape
	{
		[DataMember(Name = "ps")]
		public System.Collections.Generic.List<_Point> points;

		[DataMember(Name = "cs")]
		public bool closed;

		public LineShape() { }

		public LineShape(Page owner) : base(owner) => this.points = new List<_Point>();

		/// <summary>
		/// Values are read as x,y pairs: (0, 0, 10, 0) gives a two-point horizontal line. An odd
		/// count throws; an empty array leaves no points and skips Update.
		/// </summary>
		public LineShape(Page owner, params double[] values) : this(owner)
		{
			if (values.Length == 0)
				return;
			if ((values.Length % 2) != 0)
				throw new ArgumentException("нечетное число значений");
			for (int i = 0; i < values.Length; i += 2)
				points.Add(new _Point(values[i], values[i + 1]));
			Update();
		}

		/// <summary>
		/// closed is set only when values are given; an empty array returns before it.
		/// </summary>
		public LineShape(Page owner, bool isClosed = false, params double[] values) : this(owner)
		{
			if (values.Length == 0)
				return;
			if ((values.Length % 2) != 0)
				throw new ArgumentException("нечетное число значений");
			closed = isClosed;
			for (int i = 0; i < values.Length; i += 2)
				points.Add(new _Point(values[i], values[i + 1]));
			Update();
		}

		internal override void Apply(IShapeVisitor visitor, params object[] list)
		{
			visitor.Visit(this, list);
		}

		internal override object CreateUIElement(IElementFactory factory)
		{
			return factory.CreateUIElement(this);
		}

		/// <summary>
		/// The bound and pins are rebuilt from the loaded points before the base restoration runs.
		/// </summary>
		internal override void RestoreOnLoad(Page page, List<Shape> addedList)
		{
			Update();
			base.RestoreOnLoad(page, addedList);
		}

		/// <summary>
		/// Only two-point lines qualify, compared by exact equality.
		/// </summary>
		public bool IsHorisontal() => this.points.Count == 2 && this.points[0].y == this.points[1].y;

		public bool IsVertical() => this.points.Count == 2 && this.points[0].x == this.points[1].x;

		/// <summary>
		/// Only the first and last vertices can be extended.
		/// </summary>
		internal override bool CanBuild(int id)
		{
			return id == 0 || id == this.points.Count - 1;
		}

		/// <summary>
		/// If p equals either endpoint, the line becomes closed and no point is added. Otherwise
		/// closed is reset to false, and p is prepended for id 0 or appended. Any other id throws.
		/// </summary>
		public void Add(int id, _Point p)
		{
			if (CanBuild(id))
			{
				this.closed = p.Eq(this.points[0]) || p.Eq(this.points[this.points.Count - 1]);
				if (!this.closed)
				{
					if (id == 0)
						this.points.Insert(0, p);
					else
                        this.points.Add(p);
					Update();
				}
			}
			else
				throw new ArgumentException("id");
		}

		/// <summary>
		/// On a closed line the first call only reopens it and leaves p in place.
		/// </summary>
		internal void Remove(_Point p)
		{
			if (this.closed)
				this.closed = false;
			else
			{
				this.points.Remove(p);
				Update();
			}
		}

		public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
		{
			LineShape ret = new LineShape()
			{
				X = this.X,
				Y = this.Y,
				Width = this.Width,
				Height = this.Height,
				Pen = this.Pen.Clone(),
				Fill = this.Fill.Clone(),
				Owner = null,
				OriginalShape = this,
				SavedIndex = this.Owner == null ? this.SavedIndex : this._index,
				closed = this.closed,
				Data = Data,
				Angle = Angle,
				PinHeadX = PinHeadX,
				PinHeadY = PinHeadY,
				PinX = PinX,
				PinY = PinY
						};
			ClonedShape = ret;
			frag.deepList.Add(ret);
			frag.pastList.Add(ret);
			ret.points = new List<_Point>();
			// Each point is copied into a new _Point, so moving the clone leaves the original's
			// vertices unchanged.
			this.points.ForEach(p => ret.points.Add(new _Point(p)));
			Childs?.ForEach(c => ret.AddChild(c.Copy(frag, selected)));
			return ret;
		}

		public override void Move(double dx, double dy, IEnumerable<Shape> movedShapes)
		{
			points.ForEach(p => p.Offset(dx, dy));
			Update();
			Childs?.ForEach(c => c.MoveFromParent(dx, dy, movedShapes));
		}

		protected internal override void MoveFromGroup(double dx, double dy, IEnumerable<Shape> movedShapes)
		{
			points.ForEach(p => p.Offset(dx, dy));
			Update();
			Childs?.ForEach(c => c.MoveFromParent(dx, dy, movedShapes));
		}

		public bool IsResizable(int id)
		{
			// Id 3/7 are the mr/ml handles and 1/5 the tm/bm handles. A flat line (Height 0)
			// resizes only horizontally and a vertical one only vertically, because Size divides
			// by Height or Width to get the scale.
			if (Height == 0 && id != 3 && id != 7) return false;
			if (Width == 0 && id != 1 && id != 5) return false;
			return true;
		}

		public override void Size(int id, double dx, double dy)
		{
			if (!IsResizable(id))
				return; // Нельзя изменить размер для данного якоря

			_Point center, org;
			var bound = this.CalculateSize(id, dx, dy, out center, out org, false);

			// The scale factors are new size over old size, applied from the anchor side chosen by
			// id.
			this.SizeFromBound(bound, id, (bound.Width / this.Width), (bound.Height / this.Height), this.points);
			// размер внутр. прямоугольника
			_Point phalf = new _Point(bound.Width / 2, bound.Height / 2);
			// повёрнутый центр
			var rotatedCenter = Shape.RotatePoint(new _Point(bound.X + phalf.x, bound.Y + phalf.y), new _Point(X + PinX, Y + PinY), Angle);
			// The points are shifted so the new bound's centre lands on that centre rotated about
			// the old pin, which keeps a rotated line in place on screen.
			var offx = rotatedCenter.x - (bound.Width / 2) - bound.X;
			var offy = rotatedCenter.y - (bound.Height / 2) - bound.Y;
			this.points.ForEach(p => p.Offset(offx, offy));
			Update();
			bound.X += offx;
			bound.Y += offy;
			// Children are sized against the shifted bound, not the unshifted one.
			Childs?.ForEach(shape => shape.SizeFromParent(bound));
		}

		protected internal override void SizeFromGroup(Rect bound, int id, _Point offset, Rect oldBound, _Point center, _Point org)
		{
			PointsFromGroupBound(bound, oldBound, id, points);
			Update();
			// Children get the recomputed Bound rather than the group's rectangle.
			Childs?.ForEach(shape => shape.SizeFromParent(Bound));
		}

		public void Change(int id, _Point p)
		{
			if (id >= 0 && id < this.points.Count)
			{
				// Under rotation, p is first un-rotated into the shape's frame. Update then moves
				// the pin, so every point is shifted by the gap between the new pin rotated about
				// the old pin and the new pin; this keeps the untouched vertices where they were
				// on screen.
				if (Angle != 0)
				{
					// вычтем угол
					_Point pin = new _Point(this.X + this.PinX, this.Y + this.PinY);
					_Point pnew = Shape.RotatePoint(p, pin, -this.Angle);
					this.points[id].x = pnew.x;
					this.points[id].y = pnew.y;
					Update();
					// определим новый пин-поинт точки отсчета
					_Point new_pin = new _Point(this.X + this.PinX, this.Y + this.PinY);
					// сдвинем начала координат фигуры
					_Point pin1 = Shape.RotatePoint(new_pin, pin, this.Angle);
					var offx = pin1.x - new_pin.x;
					var offy = pin1.y - new_pin.y;
					this.points.ForEach(pt => pt.Offset(offx, offy));
					this.Update();
				}
				else
				{
					// Поворота нет
					this.points[id].x = p.x;
					this.points[id].y = p.y;
					Update();
				}
			}
		}

		/// <summary>
		/// Works on copies and leaves points unchanged: points (0,0),(10,0) with id 1, dx 5, dy 2
		/// give (0,0),(15,2). An out-of-range id throws.
		/// </summary>
		public List<_Point> CalculateChange(int id, double dx, double dy)
		{
			if (id >= 0 && id < points.Count)
			{
				List<_Point> ret = new List<_Point>();
				points.ForEach(p => ret.Add(new _Point(p)));
				ret[id].x += dx;
				ret[id].y += dy;
				return ret;
			}
			else
				throw new ArgumentException($"id:{id} вне диапазона");
		}

		/// <summary>
		/// pts receives scaled copies of the points and this.points is untouched; the returned
		/// bound comes from the five-argument CalculateSize.
		/// </summary>
		public Rect CalculateSize(int id, double dx, double dy, out _Point center, out List<_Point> pts)
		{
			var copy = new List<_Point>();
			pts = copy;
			// чтобы получить точные точки, скопируем их так как при вычислении center они меняются
			this.points.ForEach(p => copy.Add(new _Point(p)));
			var ret = CalculateSize(id, dx, dy, out center, out _Point _, false);

			this.SizeFromBound(ret, id, (ret.Width / this.Width), (ret.Height / this.Height), pts);
			return ret;
		}

        /// <summary>
        /// Each case keeps the side opposite the handle fixed. Case 3 (mr) with bound.Left 0 and sx
        /// 2 maps x=5 to 10. Edge handles scale one axis only, and ids outside 0–7 change nothing.
        /// </summary>
        public void SizeFromBound(Rect bound, int id, double sx, double sy, List<_Point> pts, _Point offset = null)
        {
            switch (id)
            {
				case 0: // tl
					pts.ForEach(p => p.y = bound.Bottom - ((bound.Bottom - p.y) * sy));
					pts.ForEach(p => p.x = bound.Right - ((bound.Right - p.x) * sx));
					break;
				case 1: // tm
					pts.ForEach(p => p.y = bound.Bottom - ((bound.Bottom - p.y) * sy));					
					break;
				case 2: // tr
					pts.ForEach(p => p.y = bound.Bottom - ((bound.Bottom - p.y) * sy));
					pts.ForEach(p => p.x = bound.Left + ((p.x - bound.Left) * sx));
					break;
				case 3: // mr
					pts.ForEach(p => p.x = bound.Left + ((p.x - bound.Left) * sx));					
					break;
				case 4: // br
					pts.ForEach(p => p.x = bound.Left + ((p.x - bound.Left) * sx));
					pts.ForEach(p => p.y = bound.Top + ((p.y - bound.Top) * sy));
					break;
				case 5: // bm
					pts.ForEach(p => p.y = bound.Top + ((p.y - bound.Top) * sy));					
					break;
				case 6: // bl
					pts.ForEach(p => p.x = bound.Right - ((bound.Right - p.x) * sx));
					pts.ForEach(p => p.y = bound.Top + ((p.y - bound.Top) * sy));
					break;
				case 7: // ml
					pts.ForEach(p => p.x = bound.Right - ((bound.Right - p.x) * sx));					
					break;
			}
        }

		public void PointsFromGroupBound(Rect group_bound, Rect old_group_bound, int id, List<_Point> pts)
		{
			// The scale is new group size over old group size.
			var sx = group_bound.Width / old_group_bound.Width;
			var sy = group_bound.Height / old_group_bound.Height;

			// для каждой пары событий (нач. конец) движение по x / y одинаково с одинаковой переменной, обьединяем их
			void Top(_Point p) => p.y = group_bound.Bottom - ((old_group_bound.Bottom - p.y) * sy);
			// Old coordinates are mapped to new ones: an old span 0..10 becoming 0..20 with id 3
			// sends x=5 to 0 + 5*2 = 10, while OffsetY rescales y from the top.
			void OffsetX(_Point p) => p.x = ((p.x - old_group_bound.X) * sx) + group_bound.X;
			void Left(_Point p) => p.x = group_bound.Right - ((old_group_bound.Right - p.x) * sx);
			void OffsetY(_Point p) => p.y = ((p.y - old_group_bound.Y) * sy) + group_bound.Y;
			void Right(_Point p) => p.x = group_bound.Left + ((p.x - old_group_bound.Left) * sx);
			void Bottom(_Point p) => p.y = group_bound.Top + ((p.y - old_group_bound.Top) * sy);
			foreach (var p in pts)
			{
				switch (id)
				{
					case 0: // tl
						Top(p);
						Left(p);
						break;
					case 1: // tm
						Top(p);
						OffsetX(p);
						break;
					case 2: // tr
						Top(p);
						Right(p);
						break;
					case 3: // mr
						Right(p);
						OffsetY(p);
						break;
					case 4: // br
						Right(p);
						Bottom(p);
						break;
					case 5: // bm
						Bottom(p);
						OffsetX(p);
						break;
					case 6: // bl
						Left(p);
						Bottom(p);
						break;
					case 7: // ml
						Left(p);
						OffsetY(p);
						break;
				}
			}
		}

		/// <summary>
		/// Every change to the vertices ends here, so the bound and pins match the points.
		/// </summary>
		private void Update()
		{
			SetBoundFromPoints(points);
			InitPins();
		}

		public override (double dx, double dy) GetSizePort(int id, int step)
		{
			// An id outside the vertex range gives (0, 0); otherwise a vertex at (13, 7) with step
			// 5 gives (3, 2).
			if (id < 0 || id >= points.Count) return (0, 0);
			double
				x = points[id].x % step,
				y = points[id].y % step;
			return (x, y);
		}
	}
}

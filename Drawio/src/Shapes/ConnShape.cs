/*
 * Models a connector as an orthogonal polyline from a source jack to a destination jack, with an
 * optional hub and inversion marker. The constructor orders the jacks, then either routes a fresh
 * line or continues a captured piece of another connector. When a jack moves, JackUpdated edits a
 * scratch copy held in pts: CalculateStart snapshots points and records the direction of the end
 * segment, Calculate moves the end, and TruncPoints and TruncLines tidy the result before
 * CalculateStop clears the scratch. The static ModifySegment drags one segment of a caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Drawio.Media;
using System.Runtime.Serialization;
using Drawio.Commands;

namespace Drawio.Shapes
{
	[DataContract]
	public sealed class ConnShape : Shape
	{
		[DataMember(Name = "ps")] public List<_Point> points;						// все точки ломанной линии
		[DataMember(Name = "sr")] public JackShape srcJack;     // разъем-источник.
		[DataMember(Name = "ds")] public JackShape dstJack;     // разъем-приемник.

		/// <summary>
		/// Used when the source jack has more than one connector; pen changes, moves, copies and
		/// deletion are passed on to it.
		/// </summary>
		[DataMember] HubShape hub;
		/// <summary>
		/// Marker that JackUpdated keeps at the last point of the line; it is copied, moved and
		/// deleted together with the connector.
		/// </summary>
		[DataMember] public InvShape inversion;
		[DataMember] public ConnectorType connectorType;
		/// <summary>
		/// Connector this one was extended from (TargetConnector.Conn); a copy maps it to that
		/// connector's ClonedShape.
		/// </summary>
		[DataMember] public ConnShape manualConnector;

		/// <summary>
		/// Read by BuildInitialRoute to choose where the bends go when the two ends are at
		/// different heights.
		/// </summary>
		public static BuildInitialStrategy buildStrategy { get; }

		public HubShape Hub
		{
			get => hub;
			set => hub = value;
		}

		/// <summary>
		/// Each pen setter also forwards the value to the hub, so the hub stays styled like the
		/// line.
		/// </summary>
		internal override void SetPenColor(Color value)
		{
			base.SetPenColor(value);
			Hub?.SetPenColor(value);
		}
		internal override void SetPenStyle(LineType value)
		{
			base.SetPenStyle(value);
			Hub?.SetPenStyle(value);
		}
		internal override void SetPenThickness(double value)
		{
			base.SetPenThickness(value);
			Hub?.SetPenThickness(value);
		}

		public ConnShape()
		{ }
		public ConnShape(Page owner, JackShape src, JackShape dst, TargetConnector tc) : base(owner)
		{
			srcJack = src ?? throw new ArgumentNullException("src");
			dstJack = dst ?? throw new ArgumentNullException("dst");

			// When src is on the Input side the two jacks are swapped, so the line runs from the
			// other jack into the input one.
			if (src.side == JackSide.Input)
			{
				srcJack = dst;
				dstJack = src;
			}

			points = new List<_Point>();
			// Without a captured piece the route joins the two connection points; otherwise it
			// continues tc's points and ends at the destination.
			if (tc == null)
				BuildInitialRoute(srcJack.GetConnectionPoint(), dstJack.GetConnectionPoint());
			else
			{
				manualConnector = tc.Conn;
				BuildExtensionRoute(tc, dstJack.GetConnectionPoint());
			}
			// Position and size are derived from the polyline, so this call must come after the
			// route is built.
			SetBoundFromPoints(points);
		}

		/// <summary>
		/// The bound is recomputed from points on every read and is not taken from the stored X, Y,
		/// Width and Height.
		/// </summary>
		internal override Rect Bound
		{
			get { return GetBoundFromPoints(points); }
		}

		public void CorrectOlds()
		{
			// Reverses the polyline only when srcJack is on the Input side; calling it again
			// restores the previous order.
			if (srcJack.side == JackSide.Input) points.Reverse();
		}

		public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
		{
			// A connector with either jack unselected is refused. Both jacks must
			// already be copied in this pass, because their ClonedShape is read below.
			if (!srcJack.IsSelected(selected) || !dstJack.IsSelected(selected))
				throw new Exception("нельзя копировать коннектор если он связан с невыделенной фигурой");

			var clone = new ConnShape
			{
				X = X,
				Y = Y,
				Width = Width,
				Height = Height,
				Pen = Pen.Clone(),
				Fill = Fill.Clone(),
				Owner = null,
				connectorType = this.connectorType,
				OriginalShape = this,
				srcJack = (JackShape)srcJack.ClonedShape,
				dstJack = (JackShape)dstJack.ClonedShape,
				SavedIndex = Owner == null ? SavedIndex : _index,
				manualConnector = (ConnShape)this.manualConnector?.ClonedShape,
				Data = Data
			};

			// The hub and inversion are copied through their own Copy, then linked both ways so
			// that lookups through ClonedShape and OriginalShape find them.
			if (hub != null)
			{
				clone.hub = (HubShape)hub.Copy(frag, selected);
				clone.hub.OriginalShape = this.hub;
				this.hub.ClonedShape = clone.hub;
			}

			if (this.inversion != null)
			{
				clone.inversion = (InvShape)inversion.Copy(frag, selected);
				clone.inversion.OriginalShape = inversion;
				this.inversion.ClonedShape = clone.inversion;
			}

			// ClonedShape is set before the children are copied, so any child that looks up this
			// connector's clone finds it.
			ClonedShape = clone;
			frag.deepList.Add(clone);
			frag.pastList.Add(clone);

			// Points are copied as new instances, so moving the clone leaves the original route
			// unchanged.
			clone.points = new List<_Point>();
			points.ForEach(p => clone.points.Add(new _Point(p)));

			// Registering with the cloned jacks puts the clone into their connector lists, which
			// Moving and FillRemovedList read through conns.
			clone.srcJack.AddConnector(clone);
			clone.dstJack.AddConnector(clone);

			Childs?.ForEach(c => clone.AddChild(c.Copy(frag, selected)));

			return clone;
		}

		public override void Move(double dx, double dy, IEnumerable<Shape> movedShapes)
		{
			// перемещение происходит только если коннектор полностью попадает в родительский контейнер
			if (movedShapes.Contains(this)
				&& movedShapes.Contains(srcJack.Parent)
				&& movedShapes.Contains(dstJack.Parent))
				Moving(dx, dy, movedShapes);
		}

		/// <summary>
		/// Unlike Move, a move from a parent or a group skips the check on whether both jack
		/// parents are moving.
		/// </summary>
		protected internal override void MoveFromParent(double dx, double dy, IEnumerable<Shape> movedShapes)
		{
			Moving(dx, dy, movedShapes);
		}

		protected internal override void MoveFromGroup(double dx, double dy, IEnumerable<Shape> movedShapes)
		{
			Moving(dx, dy, movedShapes);
		}

		private void Moving(double dx, double dy, IEnumerable<Shape> movedShapes)
		{
			points.ForEach(p => p.Offset(dx, dy));
			SetBoundFromPoints(points);

			Childs?.ForEach(c => c.MoveFromParent(dx, dy, movedShapes));

			// With several connectors on the source jack, a hub owned by this connector moves with
			// it; if this connector has none, ShapeTools repositions the hubs for the jack.
			if (srcJack.conns.Count > 1)
			{
				if (hub == null)
					ShapeTools.SetHubsPositions(srcJack, false);
				else
					hub.Move(dx, dy, movedShapes);
			}

			inversion?.Move(dx, dy, movedShapes);
		}

		/// <summary>
		/// Resizing by handle is a no-op for connectors.
		/// </summary>
		public override void Size(int id, double dx, double dy) { }

		/// <summary>
		/// x and y are a position, not an offset. The hit tolerance is 4 across a segment.
		/// Returns the points before the hit plus the hit projected onto the segment. For example,
		/// line (0,0),(100,0) and position (40,2) give (0,0),(40,0). Returns null on a miss.
		/// </summary>
		public TargetConnector FindPosition(double x, double y)
		{
			var tc = new TargetConnector();

			for (int i = 0; i < points.Count - 1; i++)
			{
				var p1 = points[i];
				var p2 = points[i + 1];
				tc.Points.Add(p1);
				// A horizontal segment is hit when x lies strictly between its ends and y is
				// within 4 of the line. Any other segment is tested as vertical, using p1.x. For
				// example, segment (10,0)-(10,50) and position (12,20) give the preceding points
				// plus (10,20). Because the bounds are strict, a position exactly on a bend never
				// hits.
				if (p1.y == p2.y)
				{
					if (x > Math.Min(p1.x, p2.x) && x < Math.Max(p1.x, p2.x)
						&& (y > p1.y - 4 && y < p2.y + 4))
					{
						tc.Points.Add(new _Point(x, p1.y));
						return tc;
					}
				}
				else
				{
					if (y > Math.Min(p1.y, p2.y) && y < Math.Max(p1.y, p2.y)
						&& (x > p1.x - 4 && x < p1.x + 4))
					{
						tc.Points.Add(new _Point(p1.x, y));
						return tc;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Drags segment id, which runs from pts[id] to pts[id+1], across its own direction. An end
		/// segment cannot move its jack point, so a bend is inserted next to that end and the
		/// segment's other point is shifted. A middle segment moves both of its points. With two
		/// points id 0 takes the first branch, because id 0 also equals Count-2. Fewer than two
		/// points, or an end segment of a list with too few points, throws with the count.
		/// </summary>
		public static void ModifySegment(int id, double dx, double dy, List<_Point> pts)
		{
			if (id == 0)
			{
				if (pts.Count == 2)
				{
					// Only dy is used here. For example, (0,0),(100,0) with dy 10 becomes
					// (0,0),(0,10),(100,10),(100,0).
					pts.Insert(1, new _Point(pts[0].x, pts[0].y + dy));
					pts.Insert(2, new _Point(pts[2].x, pts[2].y + dy));
				}
				else if (pts.Count > 2)
				{
					// так как линия не может быть наклонной, добавляем недостающую точку
					// чтобы двигать сегмент.
					if (pts[0].y == pts[1].y)
					{
						// For example, (0,0),(50,0),(50,30) with dy 10 becomes
						// (0,0),(0,10),(50,10),(50,30).
						pts.Insert(1, new _Point(pts[0].x, pts[0].y + dy));
						pts[2].y = pts[0].y + dy;
					}
					else
					{
						// For example, (0,0),(0,30),(50,30) with dx 5 becomes
						// (0,0),(5,0),(5,30),(50,30).
						pts.Insert(1, new _Point(pts[0].x + dx, pts[0].y));
						pts[2].x = pts[0].x + dx;
					}
				}
				else
					throw new Exception(string.Format("{0}", pts.Count));
			}
			else if (id == pts.Count - 2)
			{
				if (pts.Count > 2)
				{
					// так как линия не может быть наклонной, добавляем недостающую точку
					// чтобы двигать сегмент.
					if (pts[pts.Count - 2].y == pts[pts.Count - 1].y)
					{
						// For example, with id 1, (0,0),(0,30),(50,30) and dy 10 become
						// (0,0),(0,40),(50,40),(50,30).
						var p = new _Point();
						pts.Insert(pts.Count - 1, p);
						p.x = pts[pts.Count - 1].x;
						p.y = pts[pts.Count - 1].y + dy;
						pts[pts.Count - 3].y = pts[pts.Count - 1].y + dy;
					}
					else
					{
						// The x is read before the insert, from the old next-to-last point. For
						// example, (0,0),(50,0),(50,30) with dx 5 becomes
						// (0,0),(55,0),(55,30),(50,30).
						pts.Insert(pts.Count - 1, new _Point(pts[pts.Count - 2].x + dx, pts[pts.Count - 1].y));
						pts[pts.Count - 3].x = pts[pts.Count - 2].x;
					}
				}
				else
					throw new Exception(string.Format("{0}", pts.Count));
			}
			else
			{
				// A middle segment keeps its direction. For example, with id 1 on
				// (0,0),(0,20),(40,20),(40,60) and dy 5, points 1 and 2 move to y 25.
				if (pts[id].y == pts[id + 1].y)
				{
					pts[id].y += dy;
					pts[id + 1].y += dy;
				}
				else
				{
					pts[id].x += dx;
					pts[id + 1].x += dx;
				}
			}

			ConnShape.TruncPoints(pts);
		}

		/// <summary>
		/// Works only when there are more than three points. It walks a snapshot, so removals do
		/// not shift the loop. Each point from index 2 that equals its predecessor causes that
		/// predecessor to be removed, so the first point is never dropped. For example,
		/// (0,0),(0,10),(0,10),(50,10) becomes (0,0),(0,10),(50,10).
		/// </summary>
		public static void TruncPoints(List<_Point> pts)
		{
			if (pts.Count > 3)
			{
				var ptsTmp = new List<_Point>(pts);
				for (int i = 2; i < ptsTmp.Count; i++)
				{
					if (ptsTmp[i].Eq(ptsTmp[i - 1]))
					{
						// When only three points remain and the first and last share x, nothing
						// more is removed.
						if (pts.Count != 3 || pts[0].x != pts[2].x)
							pts.Remove(ptsTmp[i - 1]);
					}
				}
			}
		}

		/// <summary>
		/// Drops the middle point of any three consecutive points that lie on one vertical or one
		/// horizontal line. For example, (0,0),(30,0),(60,0),(60,20) loses (30,0). A line of
		/// exactly three vertical points keeps its count and instead moves the middle point's y to
		/// the last point's y.
		/// </summary>
		public static void TruncLines(List<_Point> pts)
		{
			var ptsTmp = new List<_Point>(pts);
			for (int i = 2; i < ptsTmp.Count; i++)
			{
				if (ptsTmp[i].x == ptsTmp[i - 1].x && ptsTmp[i].x == ptsTmp[i - 2].x)
				{
					if (pts.Count == 3)
						pts[1].y = pts[2].y;
					else
						pts.Remove(ptsTmp[i - 1]);
				}
				else if (ptsTmp[i].y == ptsTmp[i - 1].y && ptsTmp[i].y == ptsTmp[i - 2].y)
					pts.Remove(ptsTmp[i - 1]);
			}
		}

		/// <summary>
		/// Scratch copy of points while a jack move is being computed; it is null outside
		/// CalculateStart to CalculateStop.
		/// </summary>
		public List<_Point> pts;
		/// <summary>
		/// Direction of the segment at the moving end; while it is null, Calculate does nothing.
		/// </summary>
		bool? calcIsHorizontal;

		public void CalculateStart(JackShape jack)
		{
			pts = new List<_Point>();
			points.ForEach(p => pts.Add(new _Point(p)));

			// A two-point line sets the flag only when it is horizontal, so a vertical two-point
			// line is left unchanged by Calculate. Longer lines use the end segment at the given
			// jack, and a jack that is neither end throws.
			if (pts.Count == 2)
			{
				if (pts[0].y == pts[1].y)
					calcIsHorizontal = true;
			}
			else if (jack == srcJack)
			{
				calcIsHorizontal = (pts[0].y == pts[1].y);
			}
			else if (jack == dstJack)
			{
				calcIsHorizontal = (pts[pts.Count - 2].y == pts[pts.Count - 1].y);
			}
			else
				throw new Exception();
		}

		public void Calculate(JackShape jack, double x, double y)
		{
			if (!calcIsHorizontal.HasValue) return;

			if (pts.Count == 2)
			{
				// A straight line gains a bend so that it stays orthogonal. For example,
				// (0,0),(100,0) with the source moved to (10,20) becomes (10,20),(100,20),(100,0).
				if (calcIsHorizontal == true)
				{
					if (jack == srcJack)
					{
						pts.Insert(1, new _Point(pts[1].x, y));
						pts[0].y = y;
						pts[0].x = x;

						Debug_CheckSkew();
						Debug_CheckOverlay();
					}
					else if (jack == dstJack)
					{
						pts.Insert(1, new _Point(pts[0].x, y));
						pts[2].y = y;
						pts[2].x = x;

						Debug_CheckSkew();
						Debug_CheckOverlay();
					}
					else
						throw new Exception();
				}
			}
			else if (jack == srcJack)
			{
				// A three-point line first duplicates its middle point to get a spare bend. For
				// example, (0,0),(50,0),(50,30) with the source moved to (0,10) becomes
				// (0,10),(50,10),(50,0),(50,30).
				if (pts.Count == 3)
					pts.Insert(1, new _Point(pts[1]));

				if (calcIsHorizontal == true)
					pts[1].y = y;
				else
					pts[1].x = x;

				pts[0].y = y;
				pts[0].x = x;

				Debug_CheckSkew();
				Debug_CheckOverlay();
			}
			else if (jack == dstJack)
			{
				// The duplicated middle is inserted at index 1 here too, because both copies are
				// equal and either can serve as the bend next to the destination.
				if (pts.Count == 3)
					pts.Insert(1, new _Point(pts[1]));

				if (calcIsHorizontal == true)
					pts[pts.Count - 2].y = y;
				else
					pts[pts.Count - 2].x = x;

				pts[pts.Count - 1].y = y;
				pts[pts.Count - 1].x = x;

				Debug_CheckSkew();
				Debug_CheckOverlay();
			}
			else
				throw new Exception();
		}
		public void CalculateStop()
		{
            pts?.Clear();
			pts = null;
			calcIsHorizontal = null;
		}

		/// <summary>
		/// Returns false when no calculation is in progress, so a true result means the scratch
		/// route matches the stored route point by point.
		/// </summary>
		public bool PointsEquals()
		{
			if (pts == null) return false;

			if (pts.Count != points.Count) return false;

			for (int i = 0; i < pts.Count; i++)
			{
				if (!pts[i].Eq(points[i])) return false;
			}

			return true;
		}

		void Debug_CheckOverlay()
		{
			// два соседних вертикальных сегмента не должны слипаться
			if (pts.Count == 4 && (pts[0].x == pts[1].x) && (pts[0].x == pts[2].x) && pts[2].y > pts[1].y)
			{
				System.Diagnostics.Debug.Assert(true);
			}
		}

		/// <summary>
		/// Writes a debug line naming the first segment whose ends differ in both x and y.
		/// </summary>
		void Debug_CheckSkew()
		{
			for (int i = 1; i < pts.Count; i++)
			{
				if (pts[i].y != pts[i - 1].y && pts[i].x != pts[i - 1].x)
				{
					System.Diagnostics.Debug.Assert(true);
					System.Diagnostics.Debug.WriteLine("SKEW LINE {0}-{1}", i - 1, i);
					break;
				}
			}
		}

		protected internal override void SizeFromGroup(Rect bound, int id, _Point offset, Rect oldBound, _Point center, _Point org)
		{
			// ничего не делается
		}

		/// <summary>
		/// Equal heights give a straight two-point line. Middle routes the vertical at Arrange of
		/// the midpoint. For example, (0,0) to (100,50) puts it at Arrange(50).
		/// </summary>
		public void BuildInitialRoute(_Point pSrc, _Point pDst)
		{
			points.Add(new _Point(pSrc));
			points.Add(new _Point(pDst));

			if (pSrc.y != pDst.y)
			{
				// Remote uses one bend at the destination's x, so (0,0) to (100,50) gives
				// (0,0),(100,0),(100,50). Any other strategy value besides Middle leaves just the
				// two end points.
				if (buildStrategy == BuildInitialStrategy.Remote)
				{
					points.Insert(1, new _Point(pDst.x, pSrc.y));
				}
				else if (buildStrategy == BuildInitialStrategy.Middle)
				{
					double x = Arrange((pSrc.x + pDst.x) / 2);
					points.Insert(1, new _Point(x, pSrc.y));
					points.Insert(2, new _Point(x, pDst.y));
				}
			}
		}

		public void BuildExtensionRoute(TargetConnector tc, _Point pDst)
		{
			// Reads Owner, so the base constructor must already have set the page. When grid
			// snapping is on, the captured points are snapped with Arrange.
			if (Owner.Drawing.IsSnapToGrid)
				tc.Points.ForEach(p => points.Add(new _Point(Arrange(p.x), Arrange(p.y))));
			else
				tc.Points.ForEach(p => points.Add(new _Point(p.x, p.y)));

			// последняя точка захваченного участка линии
			var p0 = points.Last();
			// если последний сегмент горизонтальный, достраиваем вертикаль до уровня порта
			if (p0.y == points[points.Count - 2].y)
			{
				// For example, a captured (0,0),(40,0) with the destination at (100,50) adds
				// (40,50) here and then (100,50).
				points.Add(new _Point(p0.x, pDst.y));
			}
			else
			{
				// иначе строим вертикаль посередине между концом участка
				// и подключенным портом

				var xx = Arrange((p0.x + pDst.x) / 2);
				points.Add(new _Point(xx, p0.y));
				points.Add(new _Point(xx, pDst.y));
			}

			points.Add(new _Point(pDst));
		}

		internal override void Apply(IShapeVisitor visitor, params object[] list)
		{
			visitor.Visit(this, list);
		}

		internal override object CreateUIElement(IElementFactory factory)
		{
			return factory.CreateUIElement(this);
		}

		public override Command MakeDeleteSubCommand(DrawingEditor editor, List<Shape> deepList)
		{
			return new DeleteConnCommand(editor, deepList, this);
		}

		// при связывании коннектора с новой фигурой пересчитываем параметры линии и ее геометрию.
		public void JackUpdated(JackShape jack, double dx, double dy)
		{
			if (jack == null) throw new ArgumentNullException("jack");

			// Moves the matching end onto the jack's connection point by running the scratch edit.
			var cp = jack.GetConnectionPoint();
			CalculateStart(jack);
			Calculate(jack, cp.x, cp.y);

			if (pts.Count == 0)
				throw new Exception();

			// points is rebuilt from the tidied scratch copy using new instances, because
			// CalculateStop clears that copy.
			points.Clear();

			ConnShape.TruncPoints(pts);
			ConnShape.TruncLines(pts);

			pts.ForEach(pt => points.Add(new _Point(pt)));
			CalculateStop();

			SetBoundFromPoints(points);

			// это нужно, при связывании Junction с конектором корректируетсять координаты 1-го конца
			// и чтобы Hub лег на него, вызываем SetHubsPositions
			ShapeTools.SetHubsPositions(srcJack, false);

			// расположение Inversion зависит от последней точки линии, при перетаскивании точки
			// надо пересчитать их расположение.
			if (inversion != null)
				inversion.Center = points[points.Count - 1];
		}

		internal override void FillRemovedList(List<Shape> selected, List<Shape> deletedList)
		{
			// логика: если конец без выделения, то нужно удалить Hub если имеется
			// иначе список selected удаляется и Hub не очищается.
			if (srcJack.conns.Count > 1)
			{
				HubShape h = null;
				// The first connector on the jack removes the hub of the first sibling that is not
				// selected. Any other connector removes its own hub. The hub's current _index is
				// saved before it is queued, and a hub already in the list is not added twice.
				if (srcJack.conns[0] == this)
				{
					for (int i = 1; i < srcJack.conns.Count; i++)
					{
						if (!selected.Any(a => a == srcJack.conns[i]))
						{
							h = srcJack.conns[i].hub;
							break;
						}
					}
				}
				else
					h = hub;

				if (h != null)
				{
					h.SavedIndex = h._index;
					if (!deletedList.Contains(h))
						deletedList.Add(h);
				}
			}

			if (inversion != null)
			{
				// The inversion is always queued with its current index saved, with no duplicate
				// check.
				inversion.SavedIndex = inversion._index;
				deletedList.Add(inversion);
			}

			base.FillRemovedList(selected, deletedList);
		}

		public override ValueTuple<double, double> GetSizePort(int id, int step)
		{
			// Returns the remainder of point id against step. For example, point (23,47) with step
			// 10 gives (3,7). A negative coordinate gives a negative remainder, and an id out of
			// range gives (0,0).
			if (id < 0 || id >= points.Count)
				return new ValueTuple<double, double>(0, 0);

			var x = points[id].x % step;
			var y = points[id].y % step;

			return new ValueTuple<double, double>(x, y);
		}

		/// <summary>
		/// A connector reports no fill.
		/// </summary>
		public override Fill FindFirstFill()
		{
			return null;
		}
	}

	// кусок линии
	/// <summary>
	/// Кусок существующей линии, к которому продолжается новое соединение.
	/// </summary>
	public class TargetConnector
	{
		/// <summary>
		/// Захваченное существующее соединение.
		/// </summary>
		public ConnShape Conn { get; set; }
		public double X { get; set; }
		public double Y { get; set; }
		/// <summary>
		/// Точки захваченной части линии.
		/// </summary>
		public List<_Point> Points = new List<_Point>();
	}
}

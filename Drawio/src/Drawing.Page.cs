/*
 * Holds one page of a drawing as a serializable list of shapes with its size, name and background
 * colour, plus helpers that measure where those shapes lie. After loading, RestoreOnLoad must run
 * before the page is used: it reattaches the owning Drawing, drops stale connector hubs and orphan
 * inversion shapes, lets each shape restore itself, and applies fixes gated on drawing_version.
 * PageFragment clones a selection into its own lists, relinking the clones' parents, groups and
 * jack hubs to other clones, and records their combined bound for paste and pull.
 */
using Drawio.Shapes;
using Drawio.Media;
using System;
using System.Linq;

namespace Drawio
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.Serialization;
	using Shapes;

	[DataContract]
	public class Page
	{
		public Page()
		{
		}

		/// <summary>
		/// Pages made without a colour get Colors.White as background.
		/// </summary>
		public Page(Drawing owner, int width, int height, string title = "")
			: this(owner, width, height, Colors.White, title)
		{
		}

		public Page(Drawing owner, int width, int height, Color color, string title = "")
		{
			Drawing = owner ?? throw new ArgumentNullException(nameof(owner));
			Width = width;
			Height = height;
			Name = title;
			Color = color;
			Shapes = new List<Shape>();
		}

		/// <summary>
		/// Not a data member, so after loading it is only set again by RestoreOnLoad.
		/// </summary>
		public Drawing Drawing { get; private set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "width")]
		public int Width { get; set; }

		[DataMember(Name = "height")]
		public int Height { get; set; }

		[DataMember(Name = "color")]
		public Color Color { get; set; }

		[DataMember(Name = "shapes")]
		public List<Shape> Shapes { get; private set; }

		/// <summary>
		/// Returns true when every shape lies inside or on the edge of a page resized to width by
		/// height; an empty page always fits.
		/// </summary>
		public bool CheckSize(int width, int height)
		{
			Rect pageBound = new Rect(0, 0, width, height);
			return Shapes.Where(s => !s.InsideOrOnBorderRect(pageBound)).FirstOrDefault() == null;
		}

		/// <summary>
		/// Both edges start at 0, so the result always has its corner at the origin and never
		/// shrinks for shapes at negative coordinates; an empty page gives a zero-size rect.
		/// </summary>
		public Rect GetMinimizeBound()
		{
			double right = 0;
			double bottom = 0;
			foreach(var s in Shapes)
			{
				if(s.Bound.Right > right)
					right = s.Bound.Right;
				if(s.Bound.Bottom > bottom)
					bottom = s.Bound.Bottom;
			}
			return new Rect(0, 0, right, bottom);
		}

		/// <summary>
		/// Repairs a freshly loaded page in a fixed order: hubs first, then orphan inversions, then
		/// per-shape restore, then version fixes, so each step sees the shapes the previous one
		/// left.
		/// </summary>
		public void RestoreOnLoad(Drawing drawing)
		{
			Drawing = drawing ?? throw new ArgumentNullException(nameof(drawing));
			{   // correct hubs placement
				for(int i = 0; i < Shapes.Count; i++)
					if(Shapes[i] is ConnShape conn)
					{
						// A hub stored at exactly (0, 0) is treated as unplaced and detached
						// before the connector's inversion is re-applied.
						if(conn.Hub != null && conn.Hub.X == 0 && conn.Hub.Y == 0)
						{
							conn.Hub = null;
						}
						conn.CorrectOlds();
						Drawing.SetConnectorInversion(this, conn, Drawing.GetConnectorInversion(conn));
					}
				var invalidHubs = new List<HubShape>();
				foreach(var s in Shapes)
					if(s is ConnShape conn)
					{
						var hub = conn.Hub;
						// A jack needs at most one hub fewer than its connectors; for example, 2
						// connectors with 2 hubs gives 2 > 1, so the hub on the jack's first
						// connector is dropped.
						if(hub != null && conn.srcJack.hubs != null)
							if(conn.srcJack.hubs.Count > conn.srcJack.conns.Count - 1)
							{
								var rem = conn.srcJack.conns[0].Hub;
								conn.srcJack.hubs.Remove(rem);
								invalidHubs.Add(rem);
								conn.srcJack.conns[0].Hub = null;
							}
					}
				// Hubs are removed only after the loop, since removing from Shapes while
				// enumerating it would throw.
				foreach(var h in invalidHubs)
					Shapes.Remove(h);
			}
			{   // find invalid inversions
				// An InvShape that no connector's inversion field points to is removed from the
				// page.
				var invalidInversions = new List<InvShape>();
				var invs = Shapes.Where(s => s is InvShape);
				var conns = Shapes.Where(s => s is ConnShape);
				foreach(var i in invs)
				{
					var inv = i as InvShape;
					bool found = false;
					foreach(var c in conns)
					{
						var conn = c as ConnShape;
						if(conn.inversion == inv)
						{
							found = true;
							break;
						}
					}
					if(!found)
						invalidInversions.Add(inv);
				}
				if(invalidInversions.Count > 0)
					invalidInversions.ForEach(i => Shapes.Remove(i));
			}

			// restore shapes
			var addedShapes = new List<Shape>();
			// Shapes created during restore go into a side list and are appended afterwards, so
			// Shapes is not changed while ForEach walks it.
			Shapes.ForEach(shape => shape.RestoreOnLoad(this, addedShapes));
			addedShapes.ForEach(s => Shapes.Add(s));

			// Drawings saved below version 2 have their hub ownership rebuilt from the connectors.
			if(drawing.drawing_version < 2)
			{
				CorrectHubs();
			}

			// Below version 4, each group's items are moved to sit right after the group, keeping
			// their relative order. Example: [A, G, B, C] with G.items {C, A} sorts to [A, C],
			// removal leaves [G, B], and inserting from index 1 gives [G, A, C, B].
			if(drawing.drawing_version < 4)
			{   // group shapes places correct
				var tempList = new List<GroupShape>();
				for(int i = 0; i < Shapes.Count; i++)
					if(Shapes[i] is GroupShape group)
					{
						tempList.Add(group);
					}
				foreach(var g in tempList)
				{
					g.items = g.items.OrderBy(s => Shapes.IndexOf(s)).ToList();
					g.items.ForEach(i => Shapes.Remove(i));
					int index = Shapes.IndexOf(g) + 1;
					g.items.ForEach(i => Shapes.Insert(index++, i));
				}
			}

			// Pages loaded with no colour value fall back to white.
			if(string.IsNullOrEmpty(Color.Value))
				Color = Colors.White;
		}

		/// <summary>
		/// Clears the hubs on every jack that may have them, then re-adds each connector's hub to
		/// its source jack with both owners set. Hubs left with no connector owner are removed, and
		/// the remaining hubs are repositioned. A connector without a source jack throws.
		/// </summary>
		private void CorrectHubs() // for old version of drawings only
		{
			var exits = Shapes.Where(s => s is JackShape j && j.MayHaveHubs).ToList();
			exits.ForEach(exit => (exit as JackShape).Fix_ClearHubs());
			Shapes.Where(s => s is ConnShape).ToList()
				.ForEach(c =>
				{
					var con = c as ConnShape;
					if(con.srcJack == null)
						throw new Exception();
					var hub = con.Hub;
					if(hub != null)
					{
						hub.ConnOwner = con;
						hub.JackOwner = con.srcJack;
						con.srcJack.Fix_AddHub(hub);
					}
				});
			// ToList materializes the matches before removal so Shapes is not changed while being
			// enumerated.
			Shapes.Where(s => s is HubShape h && h.ConnOwner == null)
				.ToList()
				.ForEach(h => Shapes.Remove(h));
			exits.ForEach(exit => ShapeTools.SetHubsPositions(exit as JackShape, false));
		}

		/// <summary>
		/// Returns the connector whose Hub is the given hub, or null if none. It throws when that
		/// connector's source jack has no hub list or does not list the hub.
		/// </summary>
		private Shape GetHubMaster(HubShape hub)
		{
			foreach(var s in Shapes)
			{
				if(s is ConnShape conn && conn.Hub == hub)
				{
					if(conn.srcJack.hubs == null)
						throw new Exception();
					if(conn.srcJack.hubs.Contains(hub) == false)
						throw new Exception();
					return conn;
				}
			}
			return null;
		}
		/// <summary>
		/// Appends to the caller's list without clearing it; every JumpDstShape whose SrcJump is
		/// src is added in page order.
		/// </summary>
		public void FillDstJumps(JumpSrcShape src, List<JumpDstShape> list)
		{
			Shapes
				.ForEach(s =>
				{
					if(s is JumpDstShape dst && dst.SrcJump == src)
					{
						list.Add(dst);
					}
				});
		}
	}

	public class PageFragment
	{
		/// <summary>
		/// Each selected shape's Copy gets this fragment and the whole selection; only shapes that
		/// end up with a ClonedShape enter selList, as their clones.
		/// </summary>
		public PageFragment(IEnumerable<Shape> selected, bool pasted, bool isStencil)
		{
			if(selected == null)
				throw new ArgumentNullException(nameof(selected));

			isPasted = pasted;

			deepList = new List<Shape>();
			selList = new List<Shape>();
			pastList = new List<Shape>();
			connList = new List<ConnShape>();
			foreach(var s0 in selected)
			{
				s0.Copy(this, selected);
				if(s0.ClonedShape != null)
				{
					selList.Add(s0.ClonedShape);
				}
			}
			{
				// A cloned connector whose source jack has just one connector loses its hub, both
				// from the jack and from deepList. Those removals wait until after the loop over
				// deepList.
				var removeHubs = new List<HubShape>();
				foreach(var s in deepList)
				{
					ConnShape conn;
					if((conn = (s as ConnShape)) != null)
					{
						if(conn.Hub != null && conn.srcJack.hubs != null)
							if(conn.srcJack.conns.Count == 1)
							{
								conn.srcJack.hubs.Remove(conn.Hub);
								removeHubs.Add(conn.Hub);
								conn.Hub = null;
							}
					}
				}
				foreach(var h in removeHubs)
					deepList.Remove(h);
			}
			// Points each clone's Parent and Group at the clones of its original's parent and
			// group; the result is null where the original has none or it was not cloned.
			deepList.ForEach(s =>
			{
				s.Parent = s.OriginalShape.Parent?.ClonedShape;
				s.Group = (GroupShape)s.OriginalShape.Group?.ClonedShape;
				JackShape targetJack;
				if((targetJack = s as JackShape) != null)
				{
					var sourceJack = (JackShape)targetJack.OriginalShape;
					if(sourceJack.hubs != null)
					{
						foreach(var h in sourceJack.hubs)
						{
							// Only hubs that were cloned as HubShape are attached to the cloned
							// jack.
							if(h.ClonedShape is HubShape )
								targetJack.AddHub(h.ClonedShape as HubShape);
						}
					}
				}
			});

			// Stencil fragments keep copy order; others are sorted by SavedIndex to follow the
			// order the shapes had on the page.
			if(!isStencil)
			{
				// sort clones by index
				pastList.Sort((s1, s2) => s1.SavedIndex.CompareTo(s2.SavedIndex));
				deepList.Sort((s1, s2) => s1.SavedIndex.CompareTo(s2.SavedIndex));
			}
			dateTime = DateTime.Now;
			// Bound covers the clones left after hub removal; an empty deepList gives
			// Rect.NullRect.
			Bound = CalcBound(deepList);
		}

		public readonly DateTime dateTime;        // time of created fragment

		public Rect Bound { get; private set; }

		public readonly List<Shape> selList;      // selected shapes
		public readonly List<Shape> deepList;     // all shapes from selected deep
		public readonly List<Shape> pastList;     // all deep shapes with no parents

		public readonly List<ConnShape> connList; // base list of connectors
		public readonly bool isPasted;            // is from paste (is true for pull)

		/// <summary>
		/// Builds a new fragment by copying this fragment's selected clones, marked as pasted and
		/// not a stencil.
		/// </summary>
		public PageFragment Pull()
		{
			return new PageFragment(selList, true, false);
		}

		public static Rect CalcBound(IList<Shape> list)
		{
			if(list == null)
				throw new ArgumentNullException(nameof(list));
			if(list.Count == 0)
				return Rect.NullRect;

			Rect bound = list[0].Bound;
			for(int i = 1; i < list.Count; i++)
			{
				Rect r = list[i].Bound;
				bound = CombineRect(bound, r);
			}
			return bound;
		}

		/// <summary>
		/// Example: (0, 0, 10, 10) and (5, -2, 10, 4) give X 0 and Y -2, width max(10, 15) - 0 = 15
		/// and height max(10, 2) + 2 = 12.
		/// </summary>
		public static Rect CombineRect(Rect r1, Rect r2)
		{
			// calculate left and top
			Rect rect = new Rect
			{
				X = Math.Min(r1.Left, r2.Left),
				Y = Math.Min(r1.Top, r2.Top)
			};

			rect.Width = Math.Max(r1.Right, r2.Right) - rect.X;
			rect.Height = Math.Max(r1.Bottom, r2.Bottom) - rect.Y;
			return rect;
		}

		/// <summary>
		/// Uses each shape's X and Y rather than its Bound; an empty list throws
		/// ArgumentNullException as a null list does.
		/// </summary>
		public static (double l, double t) GetLeftTop(IList<Shape> list)
		{
			if(list == null)
				throw new ArgumentNullException(nameof(list));
			if(list.Count == 0)
				throw new ArgumentNullException(nameof(list));

			double left = list[0].X;
			double top = list[0].Y;
			for(int i = 1; i < list.Count; i++)
			{
				if(list[i].X < left)
					left = list[i].X;
				if(list[i].Y < top)
					top = list[i].Y;
			}
			return (left, top);
		}
	}
}

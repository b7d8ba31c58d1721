/*
 * A jump source shape holds a caption and a list of destination jumps. It keeps its first child
 * TextShape showing the signs of every destination, one per line. Adding, inserting and removing a
 * destination each rebuild that text. The list is created lazily and set back to null once it
 * empties.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;

namespace Drawio.Shapes
{

	[DataContract]
    public sealed class JumpSrcShape : Shape
    {
		
		[DataMember]
		public string Caption { get; set; }

		[DataMember]
		public List<JumpDstShape> DestJumps { get; set; }

		public JumpSrcShape() { }

		/// <summary>
		/// Unlike the destination, no list is created here; DestJumps stays null until the first
		/// destination arrives.
		/// </summary>
		public JumpSrcShape(Page owner) : base(owner)
		{
			Width = Drawing.JUMP_WIDTH;
			Height = Drawing.JUMP_HEIGHT;
		}

		public void AddDestination(JumpDstShape dst)
		{
			if (DestJumps == null)
				DestJumps = new List<JumpDstShape>();
			// Duplicates are skipped, but the text is rebuilt either way.
			if (!DestJumps.Contains(dst))
				DestJumps.Add(dst);
			UpdateDestSigns();
		}

		/// <summary>
		/// When dst is not yet present, index must lie in 0..Count; DeleteJumpDestShape supplies
		/// the index it recorded.
		/// </summary>
		public void InsertDestination(int index, JumpDstShape dst)
		{
			if (DestJumps == null)
				DestJumps = new List<JumpDstShape>();
			if (!DestJumps.Contains(dst))
				DestJumps.Insert(index, dst);
			UpdateDestSigns();
		}

		/// <summary>
		/// DestJumps must be non-null here; removing the last destination nulls it, which
		/// UpdateDestSigns treats as empty text.
		/// </summary>
		public void RemoveDestination(JumpDstShape dst)
		{
			if (DestJumps.Contains(dst))
				DestJumps.Remove(dst);
			if (DestJumps.Count == 0)
				DestJumps = null;
			UpdateDestSigns();
		}

		/// <summary>
		/// Childs[0] must be a TextShape. Destinations in order, one with signs A and B and one
		/// with none, give "A\nB\n" followed by the JumpNotConnected resource and "\n".
		/// </summary>
		public void UpdateDestSigns()
		{
			if (DestJumps == null)
			{
				(Childs[0] as TextShape).text = "";
				return;
			}
			var builder = new StringBuilder();
			foreach (var dest in DestJumps)
			{
				if (dest.Signs.Count == 0)
				{
					builder.Append(Res.Resource.JumpNotConnected);
					builder.Append("\n");
				}
				else
				{
					foreach (var n in dest.Signs)
					{
						builder.Append(n);
						builder.Append("\n");
					}
				}

			}
			(Childs[0] as TextShape).text = builder.ToString();
		}

		/// <summary>
		/// DestJumps is not copied, so the clone starts unconnected.
		/// </summary>
		public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
		{
			JumpSrcShape Src = new JumpSrcShape()
			{
				X = this.X,
				Y = this.Y,
				Width = this.Width,
				Height = this.Height,
				Pen = this.Pen.Clone(),
				Fill = this.Fill.Clone(),
				Owner = null,
				OriginalShape = this,
				Caption = this.Caption,
				SavedIndex = this.Owner == null ? this.SavedIndex : this._index,
				Data = Data
			};
			ClonedShape = Src;
			frag.deepList.Add(ClonedShape);
			frag.pastList.Add(ClonedShape);
			Childs?.ForEach(c =>
			{
				var childClone = c.Copy(frag, selected);

				ClonedShape.AddChild(childClone);
			});
			return ClonedShape;
		}

		internal override void Apply(IShapeVisitor visitor, params object[] list)
		{
			visitor.Visit(this, list);
		}

		internal override object CreateUIElement(IElementFactory factory)
		{
			return factory.CreateUIElement(this);
		}		

		public override void Size(int id, double dx, double dy)
		{
			return;
		}

		/// <summary>
		/// Text children count only when they hold non-whitespace text, so an empty caption area
		/// does not widen the borders; IsNullOrWhiteSpace already covers the empty case.
		/// </summary>
		public override void CheckBorders(ref double dx, ref double dy, ref double rx, ref double ry, TextMeter textMeter)
		{
			base.CheckBorders(ref dx, ref dy, ref rx, ref ry, textMeter);
			foreach (var item in Childs)
			{
				if (item is TextShape txt)
				{
					if (!string.IsNullOrEmpty(txt.text) && !string.IsNullOrWhiteSpace(txt.text))
						item.CheckBorders(ref dx, ref dy, ref rx, ref ry, textMeter);
				}
				else
					item.CheckBorders(ref dx, ref dy, ref rx, ref ry, textMeter);
			}
		}

		/// <summary>
		/// The port is the left-middle point, X % step, unlike the destination's right-middle
		/// point.
		/// </summary>
		public override (double dx, double dy) GetSizePort(int id, int step)
		{
			double
				x = X % step,
				y = (Y + (Height / 2)) % step;
			return (x, y);
		}
	}
}

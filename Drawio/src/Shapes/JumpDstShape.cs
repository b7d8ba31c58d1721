/*
 * A jump destination shape keeps a list of caption strings with no duplicates and a reference to
 * its source jump, which builds its own text from these captions. Deleting it goes through
 * DeleteJumpDestShape, which takes it out of the source's destination list and puts it back at the
 * same position on undo. Copy duplicates the geometry, style and captions, registers the clone in
 * the fragment's lists, then copies the children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
	[DataContract]
    public sealed class JumpDstShape : Shape
    {
		[DataMember]
		public List<string> Captions { get; set; }

		[DataMember]
		public JumpSrcShape SrcJump { get; set; }

		public JumpDstShape() { }

		/// <summary>
		/// A null source throws; the parameterless constructor leaves Captions and SrcJump null, so
		/// the sign methods need Captions set first.
		/// </summary>
		public JumpDstShape(Page owner, JumpSrcShape src) : base(owner)
		{			
			SrcJump = src ?? throw new ArgumentNullException(nameof(src));
			Width = Drawing.JUMP_WIDTH;
			Height = Drawing.JUMP_HEIGHT;
			Captions = new List<string>();
		}
		/// <summary>
		/// Signs returns the same list object as Captions, so edits through either are shared.
		/// </summary>
		public List<string> Signs => Captions;

		public void AddSign(string text)
		{
			// A text already present is ignored, so each caption occurs at most once.
			if (!Captions.Contains(text))
				Captions.Add(text);		
		}

		/// <summary>
		/// Returns the index the text had before removal, or -1 if it was absent, in the form
		/// InsertSign accepts to restore it.
		/// </summary>
		public int RemoveSign(string text)
		{
			var index = -1;
			if (Captions.Contains(text))
			{
				index = Captions.IndexOf(text);
				Captions.Remove(text);
			}
			return index;
		}

		/// <summary>
		/// -1 appends; any other index must lie in 0..Count or List.Insert throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void InsertSign(int indexSing, string text)
		{
			if (!Captions.Contains(text))
			{
				if (indexSing != -1)
					Captions.Insert(indexSing, text);					
				else
				Captions.Add(text);
			}
		}

		/// <summary>
		/// SrcJump is not copied, so the clone starts with no source; SavedIndex takes the live
		/// _index only while the original has an owner.
		/// </summary>
		public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
		{
			JumpDstShape dest = new JumpDstShape()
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
				Data = Data
			};
			// A new list keeps the clone's captions independent of the original's.
			if (this.Captions != null)			
				dest.Captions = new List<string>(Captions);
			ClonedShape = dest;
			frag.deepList.Add(ClonedShape);
			frag.pastList.Add(ClonedShape);
			Childs?.ForEach(c =>
			{
				var childClone = c.Copy(frag, selected);

				ClonedShape.AddChild(childClone);
			});
			return dest;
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
			return new DeleteJumpDestShape(editor, this);
		}

		/// <summary>
		/// Handle resizing does nothing; the size stays at the jump constants set in the
		/// constructor.
		/// </summary>
		public override void Size(int id, double dx, double dy)
		{
			return;
		}

		/// <summary>
		/// Only the children feed the border check; the base check is not called for this shape.
		/// </summary>
		public override void CheckBorders(ref double dx, ref double dy, ref double rx, ref double ry, TextMeter textMeter)
		{
			foreach (var item in Childs)
			{
				item.CheckBorders(ref dx, ref dy, ref rx, ref ry, textMeter);
			}
		}

		/// <summary>
		/// The port is the right-middle point: X=10, Width=20, Y=5, Height=10, step=8 gives (30%8,
		/// 10%8) = (6, 2).
		/// </summary>
		public override (double dx, double dy) GetSizePort(int id, int step)
		{
			double
				x = (X + Width) % step,
				y = (Y + (Height / 2)) % step;
			return (x, y);
		}
	}

	class DeleteJumpDestShape : Command
	{
		private int ur_index;
		private readonly JumpDstShape jump;

		public DeleteJumpDestShape(DrawingEditor editor, JumpDstShape jump) : base(editor) => this.jump = jump;

		public override string Title => String.Empty;

		protected override void Cancel() => jump.SrcJump.InsertDestination(ur_index, jump);

		protected override void Execute()
		{
			// The position is recorded before removal so that Cancel can reinsert at the same
			// place.
			ur_index = jump.SrcJump.DestJumps.IndexOf(jump);
			jump.SrcJump.RemoveDestination(jump);
		}
	}
}

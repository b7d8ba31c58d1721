/*
 * Defines a table-like shape made of column and row definitions plus a two-dimensional array of
 * cells. The sizing constructor starts every column and row at automatic length and makes every
 * cell transparent, vertically centred and left aligned, with a reference back to this grid. Copy
 * rebuilds the definitions and cells with the same sizes and styling, then registers the clone in
 * the fragment and copies its children.
 */
using System.Collections.Generic;
using Drawio.Media;
using System.Runtime.Serialization;

namespace Drawio.Shapes
{
	[DataContract]
	public sealed class GridShape : Shape
	{
		[DataMember] public List<GridColumn> Columns { get; private set; }
		[DataMember] public List<GridRow> Rows { get; private set; }
		[DataMember] public GridCell[,] Cells { get; private set; }

		public GridShape()
		{
		}

		public GridShape(Page owner, int cols, int rows):base(owner)
		{
			// Cells is indexed [column, row], so GetLength(0) is the column count and GetLength(1)
			// is the row count.
			Cells = new GridCell[cols, rows];
			Columns = new List<GridColumn>();
			for (int i = 0; i < cols; i++)
				Columns.Add(new GridColumn(new GridLength(0, GridUnitType.Auto)));
			Rows = new List<GridRow>();
			for (int i = 0; i < rows; i++)
				Rows.Add(new GridRow(new GridLength(0, GridUnitType.Auto)));

			for (int i = 0; i < cols; i++)
				for (int j = 0; j < rows; j++)
				{
					Cells[i, j] = new GridCell(this)
					{
						Background = Colors.Transparent,
						VertAlignment = VertAlignment.Center,
						HorzAlignment = HorzAlignment.Left
					};
				}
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
		/// Колонки, строки и ячейки копируются, содержимое ячеек - нет.
		/// </summary>
		public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
		{
			var grid = new GridShape
			{
				X = X,
				Y = Y,
				Width = Width,
				Height = Height,
				Pen = Pen.Clone(),
				Fill = Fill.Clone(),
				Owner = null,
				OriginalShape = this,
				SavedIndex = Owner == null ? SavedIndex : _index,
				Data = Data,
				Angle = Angle,
				PinHeadX = PinHeadX,
				PinHeadY = PinHeadY,
				PinX = PinX,
				PinY = PinY,
				Columns = new List<GridColumn>(),
				Rows = new List<GridRow>(),
				Cells = new GridCell[Cells.GetLength(0), Cells.GetLength(1)]
			};
			// New column and row objects are built from the original widths and heights, so the
			// two grids do not share definition lists.
			Columns.ForEach(c => grid.Columns.Add(new GridColumn(c.Width)));
			Rows.ForEach(r => grid.Rows.Add(new GridRow(r.Height)));
			for (int i = 0; i < Cells.GetLength(0); i++)
				for (int j = 0; j < Cells.GetLength(1); j++)
				{
					// Each new cell points at the new grid. Content is left unset because the
					// Content setter adds shapes to Grid.Owner's page, and the clone has no owner
					// yet.
					grid.Cells[i, j] = new GridCell(grid)
					{
						Background = Cells[i, j].Background,
						Padding = Cells[i, j].Padding,
						VertAlignment = Cells[i, j].VertAlignment,
						HorzAlignment = Cells[i, j].HorzAlignment
					};
				}
			ClonedShape = grid;
			frag.deepList.Add(ClonedShape);
			frag.pastList.Add(ClonedShape);

			Childs?.ForEach(c => ClonedShape.AddChild(c.Copy(frag, selected)));
			return ClonedShape;
		}
    }
}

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
			// Cells are indexed [column, row]. A negative count throws when the array is created,
			// and zero gives an empty grid.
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
    }
}

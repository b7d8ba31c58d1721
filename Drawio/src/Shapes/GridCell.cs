using Drawio.Media;
using System;
using System.Runtime.Serialization;
namespace Drawio.Shapes
{
    /// <summary>
    /// Ячейка сетки
    /// </summary>
	[DataContract]
    public class GridCell
    {
		[DataMember] public Color Background { get; set; }
		[DataMember] public Thickness Padding { get; set; }
		[DataMember] public HorzAlignment HorzAlignment { get; set; }
		[DataMember] public VertAlignment VertAlignment { get; set; }
		[DataMember] public GridShape Grid { get; set; }
		[DataMember] private Shape content;

        /// <summary>
        /// Содержимое фрейма. То есть, это та графика, что будет внутри отвечающего на чертеже прямоугольного фрейма.
        /// Этот фрейм задается размерами ячейки сетки.
        /// </summary>
		public Shape Content
		{
			get { return content; }
			set
			{
				// Jacks, hubs and connectors are never allowed as content.
				if (value is JackShape || value is HubShape || value is ConnShape)
					throw new ArgumentException("av:syserror: в сетку нельзя помещать Jack, Hub, Conn");

				if (content != null)
					Grid.Owner.Shapes.Remove(content);
				content = value;
				// Needs Grid with an owner; the parameterless constructor leaves Grid null.
				// Content is put on the grid's page.
				if (value != null)
				{
					content.Grid = Grid;
					content.Owner = Grid.Owner;
					Grid.Owner.Shapes.Add(content);
				}
			}
		}

		public GridCell()
		{
		}

        public GridCell(GridShape grid)
        {
            Grid = grid ?? throw new ArgumentNullException("grid");
        }
    }
}

/*
 * Serializable column widths and row heights, each wrapping a GridLength that pairs a number with
 * a GridUnitType. Properties have private setters, so values come only from the two constructors
 * or deserialization.
 */
namespace Drawio
{
	using System.Runtime.Serialization;

	[DataContract]
	public class GridColumn
	{
		public GridColumn()
		{ }

		public GridColumn(GridLength width)
		{
			Width = width;
		}

		[DataMember]
		public GridLength Width { get; set; }
	}

	[DataContract]
	public class GridRow
	{
		public GridRow()
		{ }

		public GridRow(GridLength height)
		{
			Height = height;
		}

		[DataMember]
		public GridLength Height { get; set; }
	}

	[DataContract]
	public struct GridLength
	{
		[DataMember]
		public GridUnitType GridUnitType { get; private set; }

		[DataMember]
		public double Value { get; private set; }

		/// <summary>
		/// A bare number is taken as pixels.
		/// </summary>
		public GridLength(double pixels)
		{
			Value = pixels;
			GridUnitType = GridUnitType.Pixel;
		}

		public GridLength(double value, GridUnitType type)
		{
			Value = value;
			GridUnitType = type;
		}
	}
}

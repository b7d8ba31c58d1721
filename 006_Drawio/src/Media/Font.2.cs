#region Using directives

using System;

#endregion

namespace Drawio.Media {
	/// <summary>
	/// Describes the thickness of a font.
	/// </summary>
	public enum FontWeight {
		/// <summary>
		/// Specifies a normal weight font.
		/// </summary>
		Normal,
		/// <summary>
		/// Specifies a thin weight font, which has a System.Windows.FontWeight value of Thin.
		/// </summary>
		Thin,
		/// <summary>
		/// Specifies an extra-light weight font, which has a System.Windows.FontWeight value of ExtraLight.
		/// </summary>
		ExtraLight,
		/// <summary>
		///  Specifies an ultra-light weight font, which has a System.Windows.FontWeight value of UltraLight.
		/// </summary>
		UltraLight,
		/// <summary>
		/// Specifies a light weight font, which has a System.Windows.FontWeight value of Light.
		/// </summary>
		Light,
		/// <summary>
		/// Specifies a regular weight font, which has a System.Windows.FontWeight value of Regular.
		/// </summary>
		Regular,
		/// <summary>
		/// Specifies a medium weight font, which has a System.Windows.FontWeight value of Medium.
		/// </summary>
		Medium,
		/// <summary>
		/// Specifies a demi-bold weight font, which has a System.Windows.FontWeight value of DemiBold.
		/// </summary>
		DemiBold,
		/// <summary>
		/// Specifies a semi-bold weight font, which has a System.Windows.FontWeight value of SemiBold.
		/// </summary>
		SemiBold,
		/// <summary>
		/// Specifies a bold weight font, which has a System.Windows.FontWeight value of Bold.
		/// </summary>
		Bold,
		/// <summary>
		/// Specifies an extra-bold weight font, which has a System.Windows.FontWeight value of ExtraBold.
		/// </summary>
		ExtraBold,
		/// <summary>
		/// Specifies an ultra-bold weight font, which has a System.Windows.FontWeight value of UltraBold.
		/// </summary>
		UltraBold,
		/// <summary>
		/// Specifies a black weight font, which has a System.Windows.FontWeight value of Black.
		/// </summary>
		Black,
		/// <summary>
		/// Specifies a heavy weight font, which has a System.Windows.FontWeight value of Heavy.
		/// </summary>
		Heavy,
		/// <summary>
		/// Specifies an extra-black weight font, which has a System.Windows.FontWeight value of ExtraBlack.
		/// </summary>
		ExtraBlack,
		/// <summary>
		/// Specifies an ultra-black weight font, which has a System.Windows.FontWeight value of UltraBlack.
		/// </summary>
		UltraBlack
	}

	/// <summary>
	/// Describes the style of a font.
	/// </summary>
	[Flags]
	public enum FontStyles {
		/// <summary>
		/// Specifies a normal font.
		/// </summary>
		Normal = 0,
		/// <summary>
		/// Specifies a bold font.
		/// </summary>
		Bold = 1,
		/// <summary>
		/// Specifies an italic font.
		/// </summary>
		Italic = 2,
		/// <summary>
		/// Specifies an underline.
		/// </summary>
		Underline = 4,
		/// <summary>
		/// Specifies a Strikethrough.
		/// </summary>
		Strike = 8
	}

	/// <summary>
	/// Font property identifiers, one per editable font attribute.
	/// </summary>
	public enum FontProperties {
		/// <summary>
		/// Specifies font's foreground color property.
		/// </summary>
		Foreground,
		/// <summary>
		/// Specifies font's family property.
		/// </summary>
		Family,
		/// <summary>
		/// Specifies font's size property.
		/// </summary>
		Size,
		/// <summary>
		/// Specifies font's style property.
		/// </summary>
		Style
	}

	/// <summary>
	/// End-cap styles for drawn lines.
	/// </summary>
	public enum LineCap {
		/// <summary>
		/// Specifies a square cap that squares off the end of the line at the end point.
		/// </summary>
		Flat,
		/// <summary>
		/// Specifies a square cap that extends past the end point of the line by a distance equal to half the line thickness.
		/// </summary>
		Square,
		/// <summary>
		/// Specifies a round cap that extends past the end point of the line by a distance equal to half the line thickness.
		/// The circular arc has a radius equal to half the thickness of the line.
		/// </summary>
		Round,
		/// <summary>
		/// Specifies a triangular cap that has an apex at a distance equal to half the line thickness from the end point
		/// and has a base perpendicular to the line producing an isosceles triangle.
		/// </summary>
		Triangle
	}
}

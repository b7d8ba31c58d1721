using System;
using System.Runtime.Serialization;

namespace Drawio.Media
{
    [DataContract]
    public sealed class Font
    {
        [DataMember]
        public string Face;
        
        [DataMember]
        public double Size;
        [DataMember]
        public Color Foreground;
        [DataMember]
        public Color Background;
        [DataMember]
        public FontStyles Style;
        [DataMember]
        public FontWeight Weight;

        /// <summary>
        /// Not serialized.
        /// </summary>
        [IgnoreDataMember]
        public bool styleOn;

        /// <summary>
        /// Used only by Clone.
        /// </summary>
        private Font() { }

        /// <summary>
        /// Colours are rebuilt from Value, so the copy always has a '#'-free Value, and an empty
        /// Value becomes "0".
        /// </summary>
        public Font(Font extFont)
        {
            this.Face = extFont.Face;
            this.Size = extFont.Size;
            this.Foreground = new Color(extFont.Foreground.Value);
            this.Background = new Color(extFont.Background.Value);
            this.Style = extFont.Style;
            this.Weight = extFont.Weight;
        }
        public Font(string face, double size, Color foreground, Color background,FontStyles style,FontWeight weight)
        {
            this.Face = face;
            this.Size = size;
            this.Foreground = new Color(foreground.Value);
            this.Background = new Color(background.Value);
            this.Style = style;
            this.Weight = weight;
        }

        public Font Clone()
        {
            return new Font()
            {
                Face = this.Face,
                Size = this.Size,
                Foreground = this.Foreground, // Value type, not need to clone
                Background = this.Background,
                Style = this.Style,
                Weight = this.Weight
            };
        }

        /// <summary>
        /// Face is compared with Equals, so Face must be non-null on this instance.
        /// </summary>
        public bool Eq(Font font)
        {
            return Face.Equals(font.Face) && Size == font.Size && Foreground.Equals(font.Foreground) && Background.Equals(font.Background) && Style == font.Style && Weight == font.Weight;
        }

        public bool Eq(string face , double size, Color foreground, Color background, FontStyles style, FontWeight weight)
        {
            return Face.Equals(face) && Size == size && Foreground.Equals(foreground) && Background.Equals(background) && Style == style && Weight == weight;
        }
    }
}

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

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

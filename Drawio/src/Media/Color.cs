/*
 * Holds an ARGB color as one hex string in Value and derives the A, R, G and B channels on demand
 * by parsing that string as a 32-bit number. The constructors build Value from a hex string, a
 * packed uint or separate bytes, and the channel setters rewrite two-character slices of it.
 * Equals, both operators, ToString and GetHashCode work on the parsed channels rather than the raw
 * text, so differently cased or shorter strings can still match. A Color with null or empty Value,
 * as in a default struct, reads every channel as 0 and never equals anything. Colors supplies
 * named presets.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Drawio.Media
{
    [DataContract]
    public struct Color
    {
        #region properties
        /// <summary>
        /// The only stored and serialized state; each channel getter parses it with UInt32.Parse,
        /// so a Value that is not hexadecimal makes those getters throw.
        /// </summary>
        [DataMember]
        public string Value { get; private set; }
        #endregion
        #region ctor
        /// <summary>
        /// ctor
        /// </summary>
        public Color(string hexString)
        {
            // A null or empty input becomes "0", so Value is non-empty after this constructor and
            // every channel reads as 0.
            if (string.IsNullOrEmpty(hexString))
                hexString = "0";
            // Every '#' is removed, so "#FF336699" is stored as "FF336699"; otherwise the text is
            // kept as given, with no padding or case change.
            this.Value = hexString.Replace("#", "");
        }

        public Color(uint value)
        {
            // Each shift brings one byte to the bottom and the cast keeps it: for 0xFF336699, a is
            // 0xFF, r 0x33, g 0x66 and b 0x99.
            byte a = (byte)(value >> 24);
            byte r = (byte)(value >> 16);
            byte g = (byte)(value >> 08);
            byte b = (byte)(value);


            // X2 writes each byte as two uppercase digits, so Value here is always eight
            // characters, "FF336699" for the example above.
            this.Value = a.ToString("X2") + r.ToString("X2") + g.ToString("X2") + b.ToString("X2");
        }

        /// <summary>
        /// Delegates with alpha 255, giving an opaque color.
        /// </summary>
        public Color (byte r,byte g,byte b):this(255,r,g,b)
        {

        }
        /// <summary>
        /// Same AARRGGBB layout as the uint constructor: (255, 16, 32, 48) gives "FF102030".
        /// </summary>
        public Color(byte a, byte r, byte g, byte b)
        {
            this.Value = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", a, r, g, b);
        }
        #endregion
        #region properties
        public byte A
        {
            // The whole string is parsed as one number, so a shorter Value is right-aligned:
            // "FF0000" parses to 0x00FF0000, giving A = 0 and R = 255.
            get { if (string.IsNullOrEmpty(this.Value)) return 0; ; return (byte)(UInt32.Parse(this.Value, NumberStyles.HexNumber) >> 24); }
            // Setters replace the two characters at fixed offsets (0 for A, 2 for R, 4 for G, 6
            // for B), which matches the eight-character AARRGGBB layout; with an empty Value they
            // do nothing.
            set { if (string.IsNullOrEmpty(this.Value)) return; this.Value = this.Value.Remove(0, 2).Insert(0, value.ToString("X2")); }
        }
        public byte R
        {
            get { if (string.IsNullOrEmpty(this.Value)) return 0; ; return (byte)(UInt32.Parse(this.Value, NumberStyles.HexNumber) >> 16); }
            set { if (string.IsNullOrEmpty(this.Value)) return; this.Value = this.Value.Remove(2, 2).Insert(2, value.ToString("X2")); }
        }
        public byte G
        {
            get { if (string.IsNullOrEmpty(this.Value)) return 0; ; return (byte)(UInt32.Parse(this.Value, NumberStyles.HexNumber) >> 8); }
            set { if (string.IsNullOrEmpty(this.Value)) return;this.Value = this.Value.Remove(4, 2).Insert(4, value.ToString("X2")); }
        }
        public byte B
        {
            get { if (string.IsNullOrEmpty(this.Value)) return 0; ; return (byte)UInt32.Parse(this.Value, NumberStyles.HexNumber); }
            set { if (string.IsNullOrEmpty(this.Value)) return; this.Value = this.Value.Remove(6, 2).Insert(6, value.ToString("X2")); }
        }
        #endregion
        #region method
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj is Color)
            {
                Color color = (Color)obj;
                // Both Values must be non-empty; after that only the four parsed channels count,
                // so "ff0000" equals "00FF0000". Null and non-Color objects give false.
                if (string.IsNullOrEmpty(Value)) return false;
                if (string.IsNullOrEmpty(color.Value)) return false;
                return (color.A == this.A) && (color.R == this.R) && (color.G == this.G) && (color.B == this.B);
            }
            return false;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(this.Value)) return "";
            // Prints the channels in decimal, alpha first, for example "255,16,32,48"; an empty
            // Value gives "".
            return string.Format("{0},{1},{2},{3}", this.A, this.R, this.G, this.B);
        }

        /// <summary>
        /// Rebuilds eight uppercase digits from the parsed channels, so a Value of "ff0000" comes
        /// back as "00FF0000".
        /// </summary>
        public string ToHexString()
        {
            if (string.IsNullOrEmpty(this.Value)) return "";
            return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }

        public override int GetHashCode()
        {
            // Hashes the decimal text from ToString, so colors with the same channels, such as
            // "ff0000" and "00FF0000", get the same hash.
            return this.ToString().GetHashCode();
        }
        #endregion
        #region static

        public static bool operator ==(Color c1, Color c2)
        {
            // Same channel comparison as Equals, and false whenever either side has an empty
            // Value.
            if (string.IsNullOrEmpty(c1.Value)) return false;
            if (string.IsNullOrEmpty(c2.Value)) return false ;
            return (c1.A == c2.A) && (c1.R == c2.R) && (c1.G == c2.G) && (c1.B == c2.B);
        }

        public static bool operator !=(Color c1, Color c2)
        {
            // True when any channel differs; like ==, it returns false when either side has an
            // empty Value, so for such colors both operators give false.
            if (string.IsNullOrEmpty(c1.Value)) return false;
            if (string.IsNullOrEmpty(c2.Value)) return false;
            return (c1.A != c2.A) || (c1.R != c2.R) || (c1.G != c2.G) || (c1.B != c2.B);
        }
        #endregion
    }

    /// <summary>
    /// Presets written as '#'-prefixed eight-digit ARGB strings; the string constructor strips the
    /// '#'.
    /// </summary>
    public static class Colors
    {
        public static readonly Color AliceBlue = new Color("#FFF0F8FF");

        public static readonly Color PaleGoldenrod = new Color("#FFEEE8AA");

        public static readonly Color Orchid = new Color("#FFDA70D6");

        public static readonly Color OrangeRed = new Color("#FFFF4500");

        public static readonly Color Orange = new Color("#FFFFA500");

        public static readonly Color OliveDrab = new Color("#FF6B8E23");

        public static readonly Color Olive = new Color("#FF808000");

        public static readonly Color OldLace = new Color("#FFFDF5E6");

        public static readonly Color Navy = new Color("#FF000080");

        public static readonly Color NavajoWhite = new Color("#FFFFDEAD");

        public static readonly Color Moccasin = new Color("#FFFFE4B5");

        public static readonly Color MistyRose = new Color("#FFFFE4E1");

        public static readonly Color MintCream = new Color("#FFF5FFFA");

        public static readonly Color MidnightBlue = new Color("#FF191970");

        public static readonly Color MediumVioletRed = new Color("#FFC71585");

        public static readonly Color MediumTurquoise = new Color("#FF48D1CC");

        public static readonly Color MediumSpringGreen = new Color("#FF00FA9A");

        public static readonly Color MediumSlateBlue = new Color("#FF7B68EE");

        public static readonly Color LightSkyBlue = new Color("#FF87CEFA");

        public static readonly Color LightSlateGray = new Color("#FF778899");

        public static readonly Color LightSteelBlue = new Color("#FFB0C4DE");

        public static readonly Color LightYellow = new Color("#FFFFFFE0");

        public static readonly Color Lime = new Color("#FF00FF00");

        public static readonly Color LimeGreen = new Color("#FF32CD32");

        public static readonly Color PaleGreen = new Color("#FF98FB98");

        public static readonly Color Linen = new Color("#FFFAF0E6");

        public static readonly Color Maroon = new Color("#FF800000");

        public static readonly Color MediumAquamarine = new Color("#FF66CDAA");

        public static readonly Color MediumBlue = new Color("#FF0000CD");

        public static readonly Color MediumOrchid = new Color("#FFBA55D3");

        public static readonly Color MediumPurple = new Color("#FF9370DB");

        public static readonly Color MediumSeaGreen = new Color("#FF3CB371");

        public static readonly Color Magenta = new Color("#FFFF00FF");

        public static readonly Color PaleTurquoise = new Color("#FFAFEEEE");

        public static readonly Color PaleVioletRed = new Color("#FFDB7093");

        public static readonly Color PapayaWhip = new Color("#FFFFEFD5");

        public static readonly Color SlateGray = new Color("#FF708090");

        public static readonly Color Snow = new Color("#FFFFFAFA");

        public static readonly Color SpringGreen = new Color("#FF00FF7F");

        public static readonly Color SteelBlue = new Color("#FF4682B4");

        public static readonly Color Tan = new Color("#FFD2B48C");

        public static readonly Color Teal = new Color("#FF008080");

        public static readonly Color SlateBlue = new Color("#FF6A5ACD");

        public static readonly Color Thistle = new Color("#FFD8BFD8");

        /// <summary>
        /// The only preset here whose alpha digits are 00; all the others begin with FF.
        /// </summary>
        public static readonly Color Transparent = new Color("#00FFFFFF");

        public static readonly Color Turquoise = new Color("#FF40E0D0");

        public static readonly Color Violet = new Color("#FFEE82EE");

        public static readonly Color Wheat = new Color("#FFF5DEB3");

        public static readonly Color White = new Color("#FFFFFFFF");

        public static readonly Color WhiteSmoke = new Color("#FFF5F5F5");

        public static readonly Color Tomato = new Color("#FFFF6347");

        public static readonly Color LightSeaGreen = new Color("#FF20B2AA");

        public static readonly Color SkyBlue = new Color("#FF87CEEB");

        public static readonly Color Sienna = new Color("#FFA0522D");

        public static readonly Color PeachPuff = new Color("#FFFFDAB9");

        public static readonly Color Peru = new Color("#FFCD853F");

        public static readonly Color Pink = new Color("#FFFFC0CB");

        public static readonly Color Plum = new Color("#FFDDA0DD");

        public static readonly Color PowderBlue = new Color("#FFB0E0E6");

        public static readonly Color Purple = new Color("#FF800080");

        public static readonly Color Silver = new Color("#FFC0C0C0");

        public static readonly Color Red = new Color("#FFFF0000");

        public static readonly Color RoyalBlue = new Color("#FF4169E1");

        public static readonly Color SaddleBrown = new Color("#FF8B4513");

        public static readonly Color Salmon = new Color("#FFFA8072");

        public static readonly Color SandyBrown = new Color("#FFF4A460");

        public static readonly Color SeaGreen = new Color("#FF2E8B57");

        public static readonly Color SeaShell = new Color("#FFFFF5EE");

        public static readonly Color RosyBrown = new Color("#FFBC8F8F");

        public static readonly Color Yellow = new Color("#FFFFFF00");

        public static readonly Color LightSalmon = new Color("#FFFFA07A");

        public static readonly Color Black = new Color("#FF000000");
    }
}

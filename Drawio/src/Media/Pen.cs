/*
 * Describes a line stroke by color, thickness, end caps and line type. The class is serializable
 * and offers copy constructors, Clone and field-by-field comparison. LineTypeCollections holds
 * shared double arrays named after line patterns.
 */
using System;
using System.Runtime.Serialization;

namespace Drawio.Media
{
    [DataContract]
    public sealed class Pen
    {
        [DataMember]
        public Color Color;
        [DataMember]
        public double Thickness;
        [DataMember]
        public LineCap StartCap;
        [DataMember]
        public LineCap EndCap;
        [DataMember]
        public LineType LineType;

        #region ctor
        public Pen()
        {
        }

        /// <summary>
        /// Only the color and a thickness of 1 are set; both caps keep the first LineCap value,
        /// Flat, and LineType keeps its default.
        /// </summary>
        public Pen(Color color)
        {
            Color = color;
            Thickness = 1;
        }

        public Pen(Pen extPen)
        {
            if (extPen == null) throw new ArgumentNullException("extPen");
            // Null is rejected first; the color is rebuilt from its parsed channels, which gives
            // Value as eight uppercase digits.
            this.Color = new Color(extPen.Color.A,extPen.Color.R,extPen.Color.G,extPen.Color.B);
            this.Thickness = extPen.Thickness;
            this.StartCap = extPen.StartCap;
            this.EndCap = extPen.EndCap;
            this.LineType = extPen.LineType;
        }

        public Pen(Color color , double thick , LineCap startCap , LineCap endCap , LineType lineType)
        {
            this.Color = color;
            this.Thickness = thick;
            this.StartCap = startCap;
            this.EndCap = endCap;
            this.LineType = lineType;
        }
        #endregion
        #region method
        public Pen Clone()
        {
            return new Pen()
            {
                Color = this.Color, // Value type, not need to clone
                Thickness = this.Thickness,
                StartCap = this.StartCap,
                EndCap = this.EndCap,
                LineType = this.LineType
            };
        }

        public bool Eq(Pen pen)
        {
            // Colors are compared with Color.Equals, so a color with an empty Value never matches;
            // thickness needs exact double equality.
            return this.Color.Equals(pen.Color) && this.Thickness == pen.Thickness &&
                   this.StartCap == pen.StartCap && this.EndCap == pen.EndCap && this.LineType == pen.LineType;
        }
        public bool Eq(Color color, double thick, LineCap startCap, LineCap endCap, LineType lineType)
        {
            return this.Color.Equals(color) && this.Thickness == thick &&
                   this.StartCap == startCap && this.EndCap == endCap && this.LineType == lineType;
        }
        #endregion
    }

    public static class LineTypeCollections
    {
        /// <summary>
        /// Solid is null and the others hold two or four values; every caller receives these same
        /// array instances.
        /// </summary>
        public static double[]
                        Solid = null,
                        Dash5x5 = new double[2] { 5, 5 },
                        Dash3x3 = new double[2] { 3, 3 },
                        DashDot = new double[4] { 7, 3, 2, 3 };
    }
}

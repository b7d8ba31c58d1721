/*
 * Wraps one serialized Color used as a fill and adds copying, cloning and comparison.
 */
using System;
using System.Runtime.Serialization;

namespace Drawio.Media
{
    [DataContract]
    public sealed class Fill
    {
        [DataMember]
        public Color Color;

        #region ctor
        public Fill()
        {
        }

        public Fill(Fill extFill)
        {
            // Rebuilds the color from its parsed channels, so the new Value is always eight
            // uppercase hex digits.
            this.Color = new Color(extFill.Color.A, extFill.Color.R, extFill.Color.G, extFill.Color.B);
        }

        public Fill(Color color)
        {
            this.Color = color;
        }
        #endregion
        #region method
        public Fill Clone()
        {
            // Color is a struct, so this assignment gives the clone its own copy.
            return new Fill()
            {
                Color = this.Color
                // Inner types don't need to be cloned
            };
        }
        /// <summary>
        /// Delegates to Color.Equals, so a fill whose color has an empty Value never matches.
        /// </summary>
        public bool Eq(Fill fill)
        {
            return this.Color.Equals(fill.Color);
        }
        public bool Eq(Color color)
        {
            return this.Color.Equals(color);
        }
        #endregion
    }
}

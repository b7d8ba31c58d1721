/*
 * Text decorations as bit flags; distinct powers of two combine with bitwise OR.
 */
using System;

namespace Drawio.Shapes
{
    [Flags]
    public enum TextDecorations
    {
        /// <summary>
        /// Zero means no flags, so HasFlag(None) is always true; compare by equality instead.
        /// </summary>
        None = 0,
        Underline = 1,
        Strikethrough = 2,
        OverLine = 4,
        Baseline = 8
    }
}

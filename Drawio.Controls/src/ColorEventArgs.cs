/*
 * Carries one Color as event data; handlers may still replace it.
 */
using System;
using System.Windows.Media;

namespace Drawio
{
    public class ColorEventArgs : EventArgs
    {
        public Color Color { get; set; }
        public ColorEventArgs(Color color) {
            Color = color;
        }
    }
}

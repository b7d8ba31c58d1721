/*
 * Loads cursors once from Styles.xaml in the Drawio.Controls assembly, inside the static
 * constructor, and exposes them as settable static properties. Some entries reuse others or the
 * system arrow instead of loading their own: crJack takes crReadyMove's cursor and crGrid takes
 * crRectangle's.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Drawio;

namespace Drawio
{
    public static class Resource
    {
        static Resource() {
            // A component URI relative to the Drawio.Controls assembly. Its keys must exist in
            // that dictionary for the casts below to yield cursors.
            var styles = new ResourceDictionary {
                Source = new Uri("/Drawio.Controls;component/Styles.xaml", UriKind.RelativeOrAbsolute)
            };

            crReadyMove = (Cursor)styles["curReadyMove"];
            crMove = (Cursor)styles["crMove"];
            crSelect = Cursors.Arrow;
            crConnect = (Cursor)styles["curConnect"];
            crRectangle = (Cursor)styles["curRect"];
            crEllipse = (Cursor)styles["curElli"];
            crGroup = (Cursor)styles["curGroup"];
            crText = (Cursor)styles["crText"];
            // These aliases copy the value at load time. Assigning crReadyMove later does not
            // change crJack.
            crJack = crReadyMove;
            crLine = Cursors.Arrow;
            crJumpSrc = Cursors.Arrow;
            crJumpDst = Cursors.Arrow;
            crRotate = (Cursor)styles["crRotate"];
            crGrid = crRectangle;
        }

        public static Cursor crReadyMove { get; set; }
        public static Cursor crMove { get; set; }
        public static Cursor crSelect { get; set; }
        public static Cursor crConnect { get; set; }
        public static Cursor crRectangle { get; set; }
        public static Cursor crEllipse { get; set; }
        public static Cursor crGroup { get; set; }
        public static Cursor crText { get; set; }
        public static Cursor crJack { get; set; }
        public static Cursor crLine { get; set; }
        public static Cursor crJumpSrc { get; set; }
        public static Cursor crJumpDst { get; set; }
        public static Cursor crRotate { get; set; }
        public static Cursor crGrid { get; set; }
    }
}

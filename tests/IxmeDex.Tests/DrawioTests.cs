/*
 * These tests drive Drawio's DrawingEditor directly, each on a fresh editor from NewEditor over a
 * single 1000 by 800 page. Its delegates measure text as six units per character by twelve high,
 * and take a shape's bounds from its own position and size. Each test draws, selects and edits,
 * then checks the shapes and the command stack, often undoing and redoing a counted number of
 * steps. A small logging Command subclass shows, by its log, the stack's capacity limit and how a
 * new push drops the redo tail.
 */
using System;
using System.Linq;
using Drawio;
using Drawio.Commands;
using Drawio.Shapes;
using Drawio.Stencils;
using Xunit;

namespace IxmeDex.Tests
{
    /// <summary>
    /// Drawio's editing engine driven the way IxmeDex's Editor and the Drawbox driver drive it:
    /// a drawing with one page, an editor over it, text measured and bounds taken by delegates
    /// (the WPF renderer gives them in the program).
    /// </summary>
    public class DrawioTests
    {
        /// <summary>
        /// The capacity becomes the command stack's limit: with 2, only the last two pushed
        /// commands are kept.
        /// </summary>
        static DrawingEditor NewEditor(int capacity = 100)
        {
            var drawing = new Drawing(10);
            drawing.Pages.Add(new Page(drawing, 1000, 800, "Page 1"));
            return new DrawingEditor(drawing, capacity)
            {
                TextMeter = (text, font) => new Rect(0, 0, text.Length * 6, 12),
                ActialBoundPosition = s => new Rect(s.X, s.Y, s.Width, s.Height)
            };
        }

        [Fact]
        public void Shapes_DrawMoveGroupAlignOrder_UndoAllThenRedoAll()
        {
            var ed = NewEditor();
            var page = ed.ActivePage;
            // Shapes join page.Shapes in drawing order, so the list begins as a then b.
            var a = ed.DrawRectangle(100, 100, 50, 30);
            var b = ed.DrawEllipse(300, 200, 40, 40);
            Assert.Equal(new Shape[] { a, b }, page.Shapes);

            ed.SelectShape(a);
            ed.MoveSelected(10, 20);
            Assert.Equal((110.0, 120.0), (a.X, a.Y));
            // With snapping off the bottom edge moves by the drag alone.
            ed.drawing.IsSnapToGrid = false;
            // With snapping off, a's height goes from 30 to 37: the third argument is added to it
            // unchanged.
            ed.SizeSelected(5, 0, 7);
            Assert.Equal(37, a.Height);
            ed.drawing.IsSnapToGrid = true;

            ed.SelectShapes(a, b);
            // Aligning left moves b's X to a's 110, the X that a has after the move.
            ed.SetAlignment(Alignment.ToLeft);
            Assert.Equal(110, b.X);

            ed.SelectShape(b);
            Assert.True(ed.SetOrderCanExecute(ZOrder.ToBack));
            bool? ordered = null;
            ed.OnShapeOrdered += (s, e) => ordered = e.Executed;
            // ToBack puts b first in page.Shapes, so the list runs from back to front.
            ed.SetOrder(ZOrder.ToBack);
            Assert.Equal(new Shape[] { b, a }, page.Shapes);
            Assert.True(ordered);

            ed.SelectShapes(a, b);
            var group = ed.GroupSelected();
            Assert.Contains(group, page.Shapes);
            Assert.Same(group, a.Group);
            Assert.Equal(new Shape[] { group }, ed.Selected);
            // A turned group turns its members with it.
            ed.RotateSelected(group, 90);
            Assert.Equal((90.0, 90.0), (a.Angle, b.Angle));

            var order = page.Shapes.ToList();
            // The stack size counts every step since the editor was made, so undoing that many
            // returns the empty, unmodified page.
            int done = ed.CommandStack.Size;
            ed.Undo(done);
            Assert.Empty(page.Shapes);
            Assert.False(ed.IsModified);
            // The order handler is told of the undo as such.
            Assert.False(ordered);

            // Redo replays the same steps, so positions, z-order and the group's membership all
            // come back.
            ed.Redo(done);
            Assert.Equal((110.0, 120.0, 110.0), (a.X, a.Y, b.X));
            Assert.Equal(order, page.Shapes);
            Assert.Same(group, b.Group);
            Assert.True(ed.IsModified);
        }

        [Fact]
        public void Font_ChangesSelectedTextUndoably_ElseTheActiveFont()
        {
            var ed = NewEditor();
            var text = ed.DrawText(100, 100, "Label");
            // The font as it is before any change, compared by Eq after the undo.
            var before = text.font;
            ed.SelectShape(text);

            ed.ChangeFontFamily("Courier New");
            ed.ChangeFontSize(20);
            ed.ChangeFontStyle(Drawio.Media.FontStyles.Bold, true);
            ed.ChangeFontForeground(Drawio.Media.Colors.Red);
            Assert.Equal(("Courier New", 20.0, Drawio.Media.FontStyles.Bold), (text.font.Face, text.font.Size, text.font.Style));
            Assert.Equal(Drawio.Media.Colors.Red, text.font.Foreground);
            // While text is selected, font changes go to that text and leave ActiveFont alone.
            Assert.Equal(before.Size, ed.ActiveFont.Size);

            // Four changes pushed four steps, so Undo(4) brings back the original font.
            ed.Undo(4);
            Assert.True(before.Eq(text.font));
            // Undo gives each text back the style it had: one already bold stays bold.
            var bold = ed.DrawText(300, 100, "Bold");
            ed.SelectShape(bold);
            ed.ChangeFontStyle(Drawio.Media.FontStyles.Bold, true);
            ed.SelectShapes(text, bold);
            ed.ChangeFontStyle(Drawio.Media.FontStyles.Bold, true);
            // Only the last bold change is undone. text returns to its old style, while bold keeps
            // the bold it already had.
            ed.Undo();
            Assert.Equal((before.Style, Drawio.Media.FontStyles.Bold), (text.font.Style, bold.font.Style));

            ed.Unselect();
            int done = ed.CommandStack.Size;
            // With nothing selected, changes go to ActiveFont and push no command, so the stack
            // size stays at done.
            ed.ChangeFontStyle(Drawio.Media.FontStyles.Italic, true);
            ed.ChangeFontStyle(Drawio.Media.FontStyles.Italic, false);
            ed.ChangeFontSize(30);
            Assert.Equal((30.0, before.Style), (ed.ActiveFont.Size, ed.ActiveFont.Style));
            Assert.Equal(done, ed.CommandStack.Size);
            Assert.True(before.Eq(text.font));
        }

        [Fact]
        public void Placement_PasteShiftedByGridStep_StencilAtDropPoint_PinsOnTheirSides()
        {
            var ed = NewEditor();
            var a = ed.DrawRectangle(200, 100, 50, 30);
            var b = ed.DrawRectangle(300, 150, 20, 20);

            // Module.EditCopy / EditPaste: the clipboard's clone comes one grid step down and right.
            var clipboard = new Drawio.Clipboard();
            ed.SelectShape(a);
            clipboard.Push(ed.Copy());
            // Pulling the copy with the grid step shifts it by one step: a at 200,100 comes back
            // at 210,110.
            var item = clipboard.Pull(ed.drawing.GridStep);
            ed.PasteWithOffset(item, clipboard.Offset, clipboard.Offset);
            ed.Paste(item);
            Assert.Equal((210.0, 110.0), (ed.Selected.Single().X, ed.Selected.Single().Y));

            // A stencil holds its shapes from a margin of 10 and is dropped with its corner at the point.
            ed.SelectShapes(a, b);
            var stencil = new Stencil(new Book(new Drawing(10) { Name = "Book" }), "Pair", ed.Copy());
            // a and b span x 200 to 320 and y 100 to 170. That is 120 by 70, plus a margin of 10
            // on each side, giving 140 by 90, with the leftmost shape at X 10.
            Assert.Equal((140, 90, 10.0), (stencil.ContentWidth, stencil.ContentHeight, stencil.Selected.Min(s => s.X)));
            // The drop point takes the content's corner, so the margin is gone and the lowest X
            // and Y are both 500.
            ed.AddStencil(stencil, new _Point(500, 500));
            Assert.Equal((500.0, 500.0), (ed.Selected.Min(s => s.X), ed.Selected.Min(s => s.Y)));

            // Pins: an output on the block's right edge, an input left of its block; no wire to itself.
            ed.SelectShape(a);
            var output = ed.AddOutput("Q", "out-data");
            ed.SelectShape(b);
            var input = ed.AddInput("X", "in-data");
            // Output X 250 is a's X 200 plus its width 50. Input X 290 is ten left of b's X 300.
            Assert.Equal((JackSide.Output, 250.0), (output.side, output.X));
            Assert.Equal((JackSide.Input, 290.0), (input.side, input.X));
            // A wire from a pin to itself is refused with null.
            Assert.Null(ed.DrawConnector(input, input, null));
        }

        [Fact]
        public void Copy_GridArcRoundedRectAndText_GetTheirOwnParts()
        {
            var ed = NewEditor();
            var grid = ed.DrawGrid(10, 10, 200, 100, 2, 3);
            grid.Cells[1, 2].Background = Drawio.Media.Colors.Red;
            var arc = ed.DrawArc(300, 10, 50, 50, 300, 35, 350, 35);
            var rounded = ed.DrawRectangle(400, 10, 40, 20);
            rounded.RadiusX = rounded.RadiusY = 5;
            var label = ed.DrawText(400, 50, "Centre");
            label.TextAlignment = TextAlignment.Center;
            ed.SelectShapes(grid, arc, rounded, label);

            // selList keeps the selection order, and each copy gets its own columns, cells, end
            // point and style values.
            var frag = ed.Copy();
            var gridCopy = Assert.IsType<GridShape>(frag.selList[0]);
            var arcCopy = Assert.IsType<ArcShape>(frag.selList[1]);
            Assert.NotSame(grid.Columns, gridCopy.Columns);
            // The copy keeps the 2 by 3 cell array and three rows, and each cell's Grid points to
            // the copy, not the original.
            Assert.Equal((2, 3, 3), (gridCopy.Cells.GetLength(0), gridCopy.Cells.GetLength(1), gridCopy.Rows.Count));
            Assert.Same(gridCopy, gridCopy.Cells[1, 2].Grid);
            Assert.Equal(Drawio.Media.Colors.Red, gridCopy.Cells[1, 2].Background);
            Assert.NotSame(arc.EndPoint, arcCopy.EndPoint);
            Assert.Equal((350.0, true), (arcCopy.EndPoint.x, arcCopy.IsLargeArc));
            var rectCopy = Assert.IsType<RectShape>(frag.selList[2]);
            Assert.Equal((5.0, 5.0, TextAlignment.Center), (rectCopy.RadiusX, rectCopy.RadiusY, Assert.IsType<TextShape>(frag.selList[3]).TextAlignment));
        }

        [Fact]
        public void Rect_NormalizeAndInside()
        {
            // With false, the corners are sorted into top-left and size: 40,25 to 10,5 gives 10,5
            // with size 30 by 20.
            Assert.Equal(new Rect(10, 5, 30, 20), Rect.Normalize(40, 25, 10, 5, false));
            // With true, the larger side wins: a 30 by 10 drag becomes 30 by 30 from the start
            // point.
            Assert.Equal(new Rect(10, 20, 30, 30), Rect.Normalize(10, 20, 40, 30, true));
            // Here the drag goes left and up by 30 and 10. The square of 30 ends at the start
            // point, so Y becomes 20 minus 30, which is -10.
            Assert.Equal(new Rect(10, -10, 30, 30), Rect.Normalize(40, 20, 10, 10, true));

            var page = new Rect(0, 0, 100, 100);
            Assert.True(Rect.Inside(page, new Rect(0, 0, 100, 100)));
            // This rect spans x 90 to 110 and so crosses the page's right edge at 100.
            Assert.False(Rect.Inside(page, new Rect(90, 10, 20, 10)));
            // NullRect equals the default Rect, while any nonzero size makes it differ.
            Assert.True(Rect.NullRect == new Rect());
            Assert.True(Rect.NullRect != new Rect(0, 0, 1, 0));
        }

        [Fact]
        public void Editor_RefusesShapesOutsidePageAndGroupsOfOne()
        {
            var ed = NewEditor();
            // x 980 plus width 50 passes the page width 1000, so nothing is drawn and no undo step
            // is pushed.
            Assert.Null(ed.DrawRectangle(980, 10, 50, 30));
            Assert.Empty(ed.ActivePage.Shapes);
            Assert.False(ed.UndoCanExecute);

            ed.SelectShape(ed.DrawRectangle(10, 10, 50, 30));
            // A group of one throws exactly Exception, since Assert.Throws does not accept
            // subclasses.
            Assert.Throws<Exception>(() => ed.GroupSelected());
            Assert.False(ed.SetOrderCanExecute(ZOrder.ToFront));
            Assert.False(ed.CanSelectedAligments());
        }

        /// <summary>
        /// A command that writes "+name" when run and "-name" when cancelled, so the log records
        /// the stack's order of calls.
        /// </summary>
        sealed class Step : Command
        {
            readonly System.Collections.Generic.List<string> log;
            readonly string name;
            public Step(DrawingEditor ed, System.Collections.Generic.List<string> log, string name) : base(ed)
            {
                this.log = log;
                this.name = name;
            }
            public override string Title => name;
            protected override void Execute() => log.Add("+" + name);
            protected override void Cancel() => log.Add("-" + name);
        }

        [Fact]
        public void CommandStack_CapacityOrderAndRedoTail()
        {
            var ed = NewEditor(capacity: 2);
            var log = new System.Collections.Generic.List<string>();
            var first = new Step(ed, log, "a");
            ed.PushCommand(first);
            ed.PushCommand(new Step(ed, log, "b"));
            // The third push exceeds capacity 2 and drops a, though a already ran.
            ed.PushCommand(new Step(ed, log, "c"));
            Assert.Equal(new[] { "b", "c" }, ed.CommandStack.Commands.Select(c => c.Title));
            // Pushing a command already on the stack throws ArgumentException.
            Assert.Throws<ArgumentException>(() => ed.PushCommand(ed.CommandStack.Commands[0]));

            // Only two commands are held, so asking for five undoes just c and b.
            ed.Undo(5);
            ed.Redo();
            // A push after a redo drops the undone c, leaving nothing to redo.
            ed.PushCommand(new Step(ed, log, "d"));
            Assert.Equal(new[] { "b", "d" }, ed.CommandStack.Commands.Select(c => c.Title));
            Assert.False(ed.RedoCanExecute);
            Assert.Equal("+a +b +c -c -b +b +d", string.Join(" ", log));
        }
    }
}

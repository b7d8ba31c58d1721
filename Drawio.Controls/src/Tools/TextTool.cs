/*
 * Creates and edits text through a TextBox laid over the canvas. GetMode opens the box over an
 * existing selectable text shape, hiding that shape and copying its text and font into the box.
 * Otherwise Draw lets the user drag out a box for new text, styled with the editor's active font.
 * The box stays open, with inProcess set, until Finish removes it and writes the result back: new
 * text is drawn, changed text is updated, and emptied text deletes the shape. Size resizes the
 * open box by its corners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Drawio.Media;
using Drawio.Shapes;
using Font = Drawio.Media.Font;
using FontFamily = System.Windows.Media.FontFamily;
using FontStyle = System.Windows.FontStyle;
using FontStyles = System.Windows.FontStyles;
using Math = System.Math;

namespace Drawio.Tools
{
    internal sealed class TextTool : Tool
    {
        private double startX;
        private double startY;
        /// <summary>
        /// The overlay editor. A single instance is reused for every edit and is added to and
        /// removed from the canvas each time.
        /// </summary>
        private readonly TextBox charact;
        /// <summary>
        /// True from the end of Draw, or from an opening GetMode, until Finish closes the box. It
        /// selects the IBeam cursor and controls Finish's early return.
        /// </summary>
        private bool inProcess;
        /// <summary>
        /// Holds the box content only inside Finish, which resets it to empty at the end.
        /// </summary>
        private string text;
        /// <summary>
        /// The text shape being edited, which stays hidden while the box is open. It is null when
        /// the box holds new text.
        /// </summary>
        private TextShape editingShape;

        /// <summary>
        /// Defaults read from the newly built TextBox before any shape font or active font is
        /// applied to it.
        /// </summary>
        public readonly double FontSize;
        public readonly FontFamily FontFamily;
        /// <summary>
        /// Box bounds captured at the start of a resize. Resume offsets from this snapshot, not
        /// from the current box.
        /// </summary>
        private Rect sizeRect;

        public TextTool(Driver driver) : base(driver)
        {
            // The default box is 20 by 5 grid steps, for example 200 by 50 with a grid step of 10.
            // Draw reuses these sizes when the user clicks without dragging.
            charact = new TextBox
            {
                BorderThickness = new System.Windows.Thickness(2),
                Cursor = Cursors.Hand,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Background = new SolidColorBrush(System.Windows.Media.Colors.White),
                Width = editor.GridStep * 20,
                Height = editor.GridStep * 5
            };

            FontSize = charact.FontSize;
            FontFamily = charact.FontFamily;
        }

        public override Cursor Cursor
        {
            get { return Resource.crText; }
        }

        public override Type ShapeType
        {
            get { return typeof(TextShape); }
        }

        public override DrawTool DrawTool
        {
            get { return DrawTool.Text; }
        }

        public override void CursorOver(double x, double y)
        {
            var shape = render.GetShapeFromPoint(x, y);
            // The IBeam cursor shows over any selectable text shape, and anywhere while the box is
            // open.
            if ((shape != null) && shape.Selectable && (shape is TextShape))
                canvas.Cursor = Cursors.IBeam;
            else if (inProcess)
                canvas.Cursor = Cursors.IBeam;
            else
                canvas.Cursor = Cursor;
        }

        public override EditMode GetMode(double x, double y)
        {
            // Selection markers are cleared before anything is decided, whether or not an edit
            // starts.
            marker.UnselectAll();
            // The hit shape is used directly rather than its Root, so a text shape inside another
            // shape can be opened.
            var root = render.GetShapeFromPoint(x, y);
            if (root != null)
            {
                var shape = root as TextShape;
                if ((shape != null) && shape.Selectable)
                {
                    // The shape is hidden so that only the box shows its text until Finish shows
                    // it again.
                    render.HideShape(shape);

                    charact.Text = shape.text;

                    // Decorations are cleared first so that an underline or strike from an earlier
                    // edit is not carried over. The collection is created only when a style needs
                    // it.
                    if (charact.TextDecorations != null) charact.TextDecorations.Clear();
                    if (shape.font.Style.HasFlag(Drawio.Media.FontStyles.Underline))
                    {
                        if (charact.TextDecorations == null)
                            charact.TextDecorations = new TextDecorationCollection();
                        charact.TextDecorations.Add(System.Windows.TextDecorations.Underline);
                    }

                    if (shape.font.Style.HasFlag(Drawio.Media.FontStyles.Strike))
                    {
                        if (charact.TextDecorations == null)
                            charact.TextDecorations = new TextDecorationCollection();
                        charact.TextDecorations.Add(System.Windows.TextDecorations.Strikethrough);
                    }

                    // Weight, style, size, face and colour are all taken from the shape's own
                    // font, not from the editor's active font.
                    if (shape.font.Style.HasFlag(Drawio.Media.FontStyles.Bold))
                        charact.FontWeight = FontWeights.Bold;
                    else charact.FontWeight = FontWeights.Normal;

                    if (shape.font.Style.HasFlag(Media.FontStyles.Italic))
                        charact.FontStyle = FontStyles.Italic;
                    else charact.FontStyle = FontStyles.Normal;

                    charact.FontSize = shape.font.Size;
                    charact.FontFamily = new FontFamily(shape.font.Face);
                    charact.Foreground = new SolidColorBrush(shape.font.Foreground.ToSys());

                    var bound = render.GetActialBoundPosition(root);
                    Canvas.SetLeft(charact, bound.Left - 4);
                    Canvas.SetTop(charact, bound.Top - 2);

                    canvas.Children.Add(charact);
                    // Focus puts the caret after the existing text.
                    Focus();

                    editingShape = shape;
                    inProcess = true;
                    // None tells the caller that no drawing or moving follows this press.
                    return EditMode.None;
                }
            }

            return EditMode.Draw;
        }

        public override void Draw(DrawState state, double x, double y)
        {
            if (state == DrawState.Start)
            {
                // Start opens a zero-size box at the unsnapped press point and styles it from
                // editor.ActiveFont.
                startX = x;
                startY = y;
                Canvas.SetLeft(charact, x);
                Canvas.SetTop(charact, y);
                charact.Width = 0;
                charact.Height = 0;
                var font = editor.ActiveFont;
                charact.FontFamily = new FontFamily(font.Face);
                charact.FontSize = font.Size;
                charact.Foreground = new SolidColorBrush(font.Foreground.ToSys());
                if (font.Style.HasFlag(Drawio.Media.FontStyles.Bold))
                    charact.FontWeight = FontWeights.Bold;
                else charact.FontWeight = FontWeights.Normal;
                if (font.Style.HasFlag(Drawio.Media.FontStyles.Italic))
                    charact.FontStyle = FontStyles.Italic;
                else charact.FontStyle = FontStyles.Normal;
                if (font.Style.HasFlag(Drawio.Media.FontStyles.Underline))
                {
                    if (charact.TextDecorations == null)
                        charact.TextDecorations = new TextDecorationCollection();
                    charact.TextDecorations.Add(System.Windows.TextDecorations.Underline);
                }

                if (font.Style.HasFlag(Drawio.Media.FontStyles.Strike))
                {
                    if (charact.TextDecorations == null)
                        charact.TextDecorations = new TextDecorationCollection();
                    charact.TextDecorations.Add(System.Windows.TextDecorations.Strikethrough);
                }

                canvas.Children.Add(charact);
                canvas.Cursor = Cursors.Cross;

                // Null marks the box as new text for Finish.
                editingShape = null;
            }
            else if (state == DrawState.Resume)
            {
                // Resume stretches the box over the normalized drag, plus Arranged.
                var rect = Rect.Normalize(startX, startY, x, y, driver.IsShiftKeyPressed);

                Canvas.SetLeft(charact, rect.X);
                Canvas.SetTop(charact, rect.Y);
                charact.Width = rect.Width + Arranged;
                charact.Height = rect.Height + Arranged;
            }
            else if (state == DrawState.Stop)
            {
                // Stop leaves the box on the canvas for typing, and inProcess makes the next
                // Finish close it.
                inProcess = true;

                // A box narrower or shorter than one grid step, as after a plain click, gets the
                // default 20 by 5 grid steps.
                if (charact.Width < editor.GridStep || charact.Height < editor.GridStep)
                {
                    charact.Width = editor.GridStep * 20;
                    charact.Height = editor.GridStep * 5;
                }
            }
        }

        public override void Move(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy)
        {
            switch (state)
            {
                case DrawState.Start:
                    base.Move(state, shape, dx, dy, rawx, rawy);
                    break;
                case DrawState.Resume:
                    // Children always receive the raw offsets. The shape itself uses dx, dy when
                    // several shapes are selected and rawx, rawy when it is the only one.
                    shape.Childs?.ForEach(c => driver.ToolFor(c).MoveFromParent(state, c, rawx, rawy));
                    if (editor.selected.Count > 1)
                    {
                        render.Move(shape, dx, dy);
                        marker.Move(shape, dx, dy);
                    }
                    else
                    {
                        render.Move(shape, rawx, rawy);
                        marker.Move(shape, rawx, rawy);
                    }

                    break;
                case DrawState.Stop:
                    break;
            }
        }

        /// <summary>
        /// Moves the shape and its children with the group by dx, dy. Unlike Move, the marker is
        /// not updated here.
        /// </summary>
        public override void MoveFromGroup(DrawState state, Shape shape, double dx, double dy, double rawx, double rawy)
        {
            shape.Childs?.ForEach(c => driver.ToolFor(c).MoveFromParent(state, c, dx, dy));
            render.Move(shape, dx, dy);
        }

        public override void SizeFromParent(DrawState state, Shape shape, Rect bound, int id)
        {
            var textShape = (shape as TextShape);

            // Only text attached to a JackShape follows its parent's new bound; other text keeps
            // its size.
            if (textShape.Parent is JackShape)
            {
                var child = textShape.GetSizeFromParent(bound);
                render.Size(shape,child);
            }
        }

        public override void SizeFromGroup(DrawState state, Shape shape, List<Rect> bounds, int id, _Point offset,
            Rect oldBound, _Point center, _Point org)
        {
            // The appended bound keeps the shape's own Width and Height and takes only the new
            // position, so resizing a group moves text without stretching it.
            Rect bound = shape.CalculateSizeFromBound(bounds[bounds.Count - 1], id, oldBound, offset.x, offset.y, true);
            bounds.Add(new Rect(bound.X, bound.Y, shape.Width, shape.Height));
            render.SizeFromGroup(shape, bounds);
        }

        public override void Focus()
        {
            charact.Focus();
            // Setting SelectionStart to the text length leaves the caret after the last character.
            // For empty text, giving focus is all that happens.
            int count = charact.Text.Length;
            if (count > 0)
            {
                charact.SelectionLength = count;
                charact.SelectionStart = count;
            }
        }

        /// <summary>
        /// Empty, so text ignores a parent's rotation.
        /// </summary>
        public override void RotateFromParent(DrawState state, Shape shape, int angle)
        {
        }

        public override bool Finish(double x, double y)
        {
            // With no open box, a click just clears the selection and reports that nothing was
            // finished.
            if (!inProcess)
            {
                editor.Unselect();
                return false;
            }

            // A press on a size anchor keeps the box open so that Size can resize it.
            if (marker.HitAnchor(x, y) == EditMode.Size)
                return false;

            marker.UnselectAll();

            inProcess = false;
            canvas.Children.Remove(charact);
            text = charact.Text;
            // The box is emptied here so its next use starts blank.
            charact.Text = string.Empty;
            // Emptied text deletes an edited shape by selecting it and calling Delete; for new
            // text, nothing is created. On this path the hidden shape is not shown again.
            if (string.IsNullOrEmpty(text))
            {
                if (editingShape != null)
                {
                    editor.SelectShape(editingShape);
                    editor.Delete();
                }

                return true;
            }
            else
            {
                if (editingShape != null)
                {
                    // UpdateText is called only when the text actually changed, with
                    // render.GetTextSize passed in for measuring.
                    if (!editingShape.text.Equals(text))
                    {
                        editor.UpdateText(editingShape, text, render.GetTextSize);
                    }
                }
                else
                {
                    // New text starts just inside the box border. A box at (100, 50) with its
                    // border of 2 gives DrawText the point (102, 52).
                    editor.DrawText(Canvas.GetLeft(charact) + charact.BorderThickness.Left,
                        Canvas.GetTop(charact) + charact.BorderThickness.Top, text);
                }
            }
            
            // Shows again the shape that GetMode hid.
            if (editingShape != null)
            {
                render.ShowShape(editingShape);
            }
            
            text = string.Empty;
            editingShape = null;
            return true;
        }

        public override void Size(DrawState state, Shape shape, int id, double dx, double dy, double x, double y)
        {
            // Size acts only while the base tool reports IsControlChanging.
            if (!IsControlChanging) return;

            switch (state)
            {
                case DrawState.Start:
                    sizeRect = new Rect(Canvas.GetLeft(charact), Canvas.GetTop(charact), charact.Width,
                        charact.Height);
                    break;
                case DrawState.Resume:
                    // Handles 0, 2, 4 and 6 drag the top-left, top-right, bottom-right and
                    // bottom-left corners, and other ids are ignored. Width and height never drop
                    // below one grid step.
                    switch (id)
                    {
                        case 0:
                            // For the top-left handle, the left and top edges stop one grid step
                            // short of the fixed opposite edges. With X 100, width 200, grid step
                            // 10 and dx 250, left becomes min(290, 350) = 290 and width becomes
                            // max(10, -50) = 10, so the right edge stays at 300.
                            Canvas.SetLeft(charact, Math.Min(sizeRect.X + sizeRect.Width - editor.GridStep,
                                sizeRect.X + dx));
                            charact.Width = Math.Max(editor.GridStep, sizeRect.Width - dx);
                            Canvas.SetTop(charact, Math.Min(sizeRect.Y + sizeRect.Height - editor.GridStep,
                                sizeRect.Y + dy));
                            charact.Height = Math.Max(editor.GridStep, sizeRect.Height - dy);
                            break;
                        case 2:
                            Canvas.SetTop(charact, sizeRect.Y + dy);
                            charact.Height = Math.Max(editor.GridStep, sizeRect.Height - dy);
                            charact.Width = Math.Max(editor.GridStep, sizeRect.Width + dx);
                            break;
                        case 4:
                            charact.Width = Math.Max(editor.GridStep, sizeRect.Width + dx);
                            charact.Height = Math.Max(editor.GridStep, sizeRect.Height + dy);
                            break;
                        case 6:
                            Canvas.SetLeft(charact, sizeRect.X + dx);
                            charact.Width = Math.Max(editor.GridStep, sizeRect.Width - dx);
                            charact.Height = Math.Max(editor.GridStep, sizeRect.Height + dy);
                            break;
                    }

                    break;
                case DrawState.Stop:
                    break;
            }
        }
    }
}

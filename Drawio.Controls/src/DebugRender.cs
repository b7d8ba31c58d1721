/*
 * Highlights diagram shapes on a WPF Canvas for a debugging view, then puts their look back. The
 * public Update and Restore methods pass an ApplyMode into the shape's Apply call, which
 * dispatches to the matching Visit method of the nested visitor. Each Visit looks up the shape's
 * WPF element through ElementFromShape, saves its original brushes into the shape's DebugInfo on
 * the first update, and recolours it. Connections also get small value labels near their source
 * and destination jacks; these are created once, kept in DebugInfo and refreshed on later updates.
 * The static fields form one style palette for every instance, and GetShapeFromPoint finds a
 * selectable shape under a point by hit-testing a small circle.
 */
using Drawio.Shapes;
using Drawio.Widgets;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

using Drawio;

namespace Drawio
{
    /// <summary>
    /// Owns the target canvas and a single visitor, so labels created while updating are added to
    /// and removed from this canvas only.
    /// </summary>
    public class DebugRender
    {
        /// <summary>
        /// When true, an element whose DebugInfo has no Custom props and is not active keeps its
        /// current stroke, fill or foreground instead of taking the inactive colour; labels are not
        /// affected by it.
        /// </summary>
        public static bool UseOriginal = false;

        /// <summary>
        /// Static, so the palette is shared by every DebugRender; a changed brush shows up only on
        /// the next Update of each shape.
        /// </summary>
        public static Brush ActiveStroke = Brushes.Red;
        public static Brush InactiveStroke = Brushes.Blue;

        /// <summary>
        /// Fills are used only by the hub visitor; all other visitors recolour just the stroke or
        /// foreground.
        /// </summary>
        public static Brush ActiveFill = Brushes.Red;
        public static Brush InactiveFill = Brushes.Blue;

        /// <summary>
        /// The Tv pairs style the value labels on connections, picked by DebugInfo.IsActive unless
        /// DebugInfo.Custom supplies its own DebugProps.
        /// </summary>
        public static Brush TvForegroundActive = Brushes.White;
        public static Brush TvForegroundInactive = Brushes.Black;

        public static FontWeight TvFontWeightActive = FontWeights.Bold;
        public static FontWeight TvFontWeightInactive = FontWeights.Bold;

        public static double TvFontSizeActive = 10;
        public static double TvFontSizeInactive = 10;
        
        /// <summary>
        /// Two units of horizontal padding and none vertically, the same for active and inactive
        /// labels.
        /// </summary>
        public static System.Windows.Thickness TvPaddingActive = new System.Windows.Thickness(2,0,2,0);
        public static System.Windows.Thickness TvPaddingInactive = new System.Windows.Thickness(2,0,2,0);
        
        public static Brush TvBackgroundActive = Brushes.Red;
        public static Brush TvBackgroundInactive = Brushes.Gainsboro;
        
        public static System.Windows.Thickness TvBorderThicknessActive = new System.Windows.Thickness(0);
        public static System.Windows.Thickness TvBorderThicknessInactive = new System.Windows.Thickness(0);
        
        public static Brush TvBorderBrushActive = Brushes.Transparent;
        public static Brush TvBorderBrushInactive = Brushes.Gray;

        /// <summary>
        /// The mode travels as the first element of the params list given to each Visit; every
        /// Visit that acts casts list[0], so the list must not be empty.
        /// </summary>
        private enum ApplyMode
        {
            None,
            Prepare,
            Update,
            Restore
        }

        private readonly Canvas _canvas;
        private readonly Visitor visitor;

        /// <summary>
        /// Radius of the circle GetShapeFromPoint tests around the point, so a click within about 5
        /// units of a thin line can still hit it.
        /// </summary>
        private readonly int HitTestLimit = 5;

        public DebugRender(Canvas canvas)
        {
            // A null canvas fails here rather than later, when labels are added to it.
            _canvas = canvas ?? throw new ArgumentNullException(nameof(canvas));
            // The visitor keeps a back-reference so it can reach the canvas and ElementFromShape.
            visitor = new Visitor(this);
        }

        /// <summary>
        /// Can be called again whenever DebugInfo changes; originals are saved only on the first
        /// pass, so later calls recolour without overwriting the saved brushes.
        /// </summary>
        public void Update(Shape shape)
        {
            shape.Apply(visitor, ApplyMode.Update);
        }

        /// <summary>
        /// Puts back the brushes saved by Update and removes connection labels; a shape never
        /// updated keeps its look, since nothing was saved for it.
        /// </summary>
        public void Restore(Shape shape)
        {
            shape.Apply(visitor, ApplyMode.Restore);
        }

        private class Visitor : IShapeVisitor
        {
            private readonly DebugRender render;

            public Visitor(DebugRender render)
            {
                this.render = render ?? throw new ArgumentNullException(nameof(render));
            }
            
            /// <summary>
            /// Arcs get no debug styling in either mode.
            /// </summary>
            public void Visit(ArcShape shape, params object[] list)
            {
            }

            public void Visit(ConnShape shape, params object[] list)
            {
                // The shape is skipped when it has no visual or its visual is not a Polyline.
                if (!(render.ElementFromShape(shape) is Polyline polyline))
                    return;

                // Prepare returns without changes here, as in every other visitor.
                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    // A null TVSrc marks the first update of this connection, so the original
                    // stroke is captured only then.
                    if (shape.DebugInfo.TVSrc == null)
                    {
                        // Store Original stroke.
                        shape.DebugInfo.SafeStroke = polyline.Stroke;

                        // Priority is Custom props, then active, then UseOriginal, then inactive;
                        // for example an inactive connection with no Custom and UseOriginal false
                        // is drawn with InactiveStroke, blue by default.
                        polyline.Stroke = shape.DebugInfo.Custom != null ?
                            ((DebugProps)shape.DebugInfo.Custom).Stroke :
                            shape.DebugInfo.IsActive ? ActiveStroke :
                            UseOriginal ? polyline.Stroke :
                            InactiveStroke;
                        
                        // Check if any connection on the source jack already has TV.
                        var hasTv = false;
                        // Connections leaving the same source jack share one source label; this
                        // connection's own TVSrc is still null here, so the loop only finds labels
                        // made for its siblings.
                        foreach (var src in shape.srcJack.conns)
                        {
                            if (src.DebugInfo != null && src.DebugInfo.TVSrc != null)
                            {
                                hasTv = true;
                                shape.DebugInfo.TVSrc = src.DebugInfo.TVSrc;
                                break;
                            }
                        }

                        // Create TV if needed ...
                        if (!hasTv)
                        {
                            // Make debug tv.
                            var tv = MakeTvElement(shape);
                            // Hidden keeps the label in layout but does not draw it, and UpdateTv
                            // never changes Visibility, so source labels stay hidden under this
                            // code.
                            tv.Visibility = Visibility.Hidden;
                            shape.DebugInfo.TVSrc = tv;
                            // The label is measured before it joins the canvas because its height
                            // is needed to place it.
                            var size = GetSize(tv);

                            if (shape.srcJack.Childs == null)
                            {
                                // Without jack children the label starts just inside the jack: a
                                // connection point at x 120 on a jack of width 10 puts its left
                                // edge at 112, two units below the first path point.
                                Canvas.SetLeft(tv, shape.srcJack.GetConnectionPoint().x - shape.srcJack.Width + 2);
                                Canvas.SetTop(tv, shape.points[0].y + 2);
                            }
                            else
                            {
                                // With children, the label sits two units right of the jack's
                                // first child text and ends one unit above the path's first point.
                                var childShape = shape.srcJack.Childs[0] as TextShape;

                                Canvas.SetLeft(tv, childShape.X + childShape.Width + 2);
                                // For a label 14 high and a first point at y 100, the top is 100 -
                                // 14 - 1 = 85.
                                Canvas.SetTop(tv, shape.points[0].y - size.Height - 1);
                            }

                            render._canvas.Children.Add(tv);
                        }
                    }
                    else
                    {
                        // Later updates reuse the stored label, which may be one shared with
                        // another connection on the same jack.
                        var border = shape.DebugInfo.TVSrc as Border;

                        var childTb = border.Child as TextBlock;
                        // The text is assigned only when it differs, so an unchanged value causes
                        // no new text layout.
                        if (!childTb.Text.Equals(shape.DebugInfo.Value))
                        {
                            childTb.Text = shape.DebugInfo.Value;
                        }

                        polyline.Stroke = shape.DebugInfo.Custom != null ?
                            ((DebugProps)shape.DebugInfo.Custom).Stroke :
                            shape.DebugInfo.IsActive ? ActiveStroke :
                            UseOriginal ? polyline.Stroke :
                            InactiveStroke;

                        // Restyles the label in case IsActive or Custom changed since it was made.
                        UpdateTv(border, shape);
                    }

                    // Each connection gets its own destination label, with no sharing as on the
                    // source side.
                    if (shape.DebugInfo.TVDst == null)
                    {
                        // Make dst debug tv.
                        var tv = MakeTvElement(shape);
                        var size = GetSize(tv);
                        
                        if (shape.dstJack.Childs == null)
                        {
                            // Placed by its right edge: with a canvas width of 800 and a
                            // connection point at x 300 the right offset is 492, so the label ends
                            // 8 units right of that point.
                            Canvas.SetRight(tv, render._canvas.Width - (shape.dstJack.GetConnectionPoint().x + 8));

                            Canvas.SetTop(tv, shape.points[shape.points.Count - 1].y + 3);
                        }
                        else
                        {
                            var childShape = shape.dstJack.Childs[0] as TextShape;

                            // The right offset W - X + 2 puts the label's right edge two units
                            // left of the child text's left edge.
                            Canvas.SetRight(tv, render._canvas.Width - childShape.X + 2);

                            // Raised by its measured height plus one so it sits just above the
                            // path's last point.
                            Canvas.SetTop(tv, shape.points[shape.points.Count - 1].y - size.Height - 1);
                        }

                        shape.DebugInfo.TVDst = tv;
                        render._canvas.Children.Add(tv);
                    }
                    else if (shape.DebugInfo.TVDst != null)
                    {
                        // The destination text is assigned on every update, unlike the source
                        // label.
                        var border = shape.DebugInfo.TVDst as Border;

                        (border.Child as TextBlock).Text = shape.DebugInfo.Value;

                        UpdateTv(border, shape);
                    }
                }

                if (mode == ApplyMode.Restore)
                {
                    // Without a saved stroke the current one is left as is.
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        polyline.Stroke = shape.DebugInfo.SafeStroke as Brush;
                    }

                    // Removing a shared source label takes it off the canvas for every connection
                    // that shares it.
                    render._canvas.Children.Remove(shape.DebugInfo.TVSrc as Border);
                    if (shape.DebugInfo.TVDst != null)
                    {
                        render._canvas.Children.Remove(shape.DebugInfo.TVDst as Border);
                    }
                }
            }

            /// <summary>
            /// Makes the same Custom, active or inactive choices as MakeTvElement, so a label looks
            /// the same whether it was just made or updated.
            /// </summary>
            private void UpdateTv(Border border, Shape shape)
            {
                border.Padding = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvPadding :
                    shape.DebugInfo.IsActive ? TvPaddingActive :
                    TvPaddingInactive;

                border.BorderBrush = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvBorderBrush :
                    shape.DebugInfo.IsActive ? TvBorderBrushActive :
                    TvBorderBrushInactive;

                border.BorderThickness = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvBorderThickness :
                    shape.DebugInfo.IsActive ? TvBorderThicknessActive :
                    TvBorderThicknessInactive;

                border.Background = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvBackground :
                    shape.DebugInfo.IsActive ? TvBackgroundActive :
                    TvBackgroundInactive;

                var tb = border.Child as TextBlock;

                tb.Foreground = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvForeground :
                        shape.DebugInfo.IsActive ? TvForegroundActive :
                        TvForegroundInactive;

                tb.FontWeight = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvFontWeight :
                    shape.DebugInfo.IsActive ? TvFontWeightActive :
                    TvFontWeightInactive;

                tb.FontSize = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvFontSize :
                    shape.DebugInfo.IsActive ? TvFontSizeActive :
                    TvFontSizeInactive;
            }

            /// <summary>
            /// Builds a TextBlock showing DebugInfo.Value inside a Border that carries padding,
            /// border and background.
            /// </summary>
            private Border MakeTvElement(ConnShape shape)
            {
                // The TextBlock's DataContext is the value string, not a Shape, so
                // GetShapeFromPoint does not resolve a hit on this text to a shape.
                var tb = new TextBlock()
                {
                    DataContext = shape.DebugInfo.Value,
                    Text = shape.DebugInfo.Value,

                    Foreground = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvForeground :
                        shape.DebugInfo.IsActive ? TvForegroundActive :
                        TvForegroundInactive,
                    FontWeight = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvFontWeight :
                        shape.DebugInfo.IsActive ? TvFontWeightActive :
                         TvFontWeightInactive,
                    FontSize = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvFontSize :
                        shape.DebugInfo.IsActive ? TvFontSizeActive :
                             TvFontSizeInactive
                };

                return new Border()
                {
                    Padding = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvPadding :
                        shape.DebugInfo.IsActive ? TvPaddingActive :
                        TvPaddingInactive,
                    BorderBrush = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvBorderBrush :
                        shape.DebugInfo.IsActive ? TvBorderBrushActive :
                        TvBorderBrushInactive,
                    BorderThickness = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvBorderThickness :
                        shape.DebugInfo.IsActive ? TvBorderThicknessActive :
                        TvBorderThicknessInactive,
                    Background = shape.DebugInfo.Custom != null ? ((DebugProps)shape.DebugInfo.Custom).TvBackground :
                        shape.DebugInfo.IsActive ? TvBackgroundActive :
                        TvBackgroundInactive,
                    Child = tb
                };
            }

            /// <summary>
            /// Measures with unlimited space so the element takes its natural size, then arranges
            /// it at that size so ActualWidth and ActualHeight are filled in before it is on the
            /// canvas.
            /// </summary>
            private Rect GetSize(FrameworkElement tb)
            {
                tb.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                tb.Arrange(new System.Windows.Rect(tb.DesiredSize));

                // Only the size matters; the rectangle is placed at the origin.
                return new Rect(0, 0, tb.ActualWidth, tb.ActualHeight);
            }

            public void Visit(ElliShape shape, params object[] list)
            {
                // Ellipse shapes recolour only their stroke.
                if (!(render.ElementFromShape(shape) is Ellipse ellipse))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    // Guarded so repeated updates keep the first, original stroke rather than
                    // saving the debug colour.
                    if (shape.DebugInfo.SafeStroke == null)
                    {
                        shape.DebugInfo.SafeStroke = ellipse.Stroke;
                    }

                    ellipse.Stroke = shape.DebugInfo.Custom != null ?
                        ((DebugProps)shape.DebugInfo.Custom).Stroke:
                        shape.DebugInfo.IsActive ? ActiveStroke : 
                        UseOriginal ? ellipse.Stroke : 
                        InactiveStroke;
                }

                if (mode == ApplyMode.Restore)
                {
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        ellipse.Stroke = shape.DebugInfo.SafeStroke as Brush;
                    }
                }
            }

            /// <summary>
            /// Grids and groups get no debug styling.
            /// </summary>
            public void Visit(GridShape shape, params object[] list)
            {
            }

            public void Visit(GroupShape shape, params object[] list)
            {
            }

            /// <summary>
            /// Hubs are drawn as an Ellipse and recolour both stroke and fill.
            /// </summary>
            public void Visit(HubShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Ellipse ellipse))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    if (shape.DebugInfo.SafeStroke == null)
                    {
                        shape.DebugInfo.SafeStroke = ellipse.Stroke;
                        // The fill is saved under the same guard as the stroke, so both originals
                        // come from the same first update.
                        shape.DebugInfo.SafeFill = ellipse.Fill;
                    }

                    ellipse.Stroke = shape.DebugInfo.Custom != null ?
                        ((DebugProps)shape.DebugInfo.Custom).Stroke :
                        shape.DebugInfo.IsActive ? ActiveStroke : 
                        UseOriginal ? ellipse.Stroke : 
                        InactiveStroke;

                    ellipse.Fill = shape.DebugInfo.Custom != null ? 
                        ((DebugProps)shape.DebugInfo.Custom).Fill :
                        shape.DebugInfo.IsActive ? ActiveFill : 
                        UseOriginal ? ellipse.Fill : 
                        InactiveFill;
                }

                if (mode == ApplyMode.Restore)
                {
                    // The fill is restored only together with the stroke, since both were saved
                    // together.
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        ellipse.Stroke = shape.DebugInfo.SafeStroke as Brush;
                        ellipse.Fill = shape.DebugInfo.SafeFill as Brush;
                    }
                }
            }

            /// <summary>
            /// Image and invisible shapes get no debug styling.
            /// </summary>
            public void Visit(ImageShape shape, params object[] list)
            {
            }

            public void Visit(InvShape shape, params object[] list)
            {
            }

            /// <summary>
            /// Jacks are drawn as a single Line, so only the stroke changes.
            /// </summary>
            public void Visit(JackShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Line line))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    if (shape.DebugInfo.SafeStroke == null)
                    {
                        shape.DebugInfo.SafeStroke = line.Stroke;
                    }

                    line.Stroke = shape.DebugInfo.Custom != null ?
                        ((DebugProps)shape.DebugInfo.Custom).Stroke :
                        shape.DebugInfo.IsActive ? ActiveStroke : 
                        UseOriginal ? line.Stroke : 
                        InactiveStroke;
                }

                if (mode == ApplyMode.Restore)
                {
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        line.Stroke = shape.DebugInfo.SafeStroke as Brush;
                    }
                }
            } 

            public void Visit(LineShape shape, params object[] list)
            {
                // Closed lines are drawn as a Polygon and open ones as a Polyline; the two
                // branches differ only in the element type.
                if (shape.closed)
                {
                    if (!(render.ElementFromShape(shape) is Polygon polygon))
                        return;

                    var mode = (ApplyMode)list[0];
                    if (mode == ApplyMode.Prepare)
                    {
                        return;
                    }

                    if (mode == ApplyMode.Update)
                    {
                        if (shape.DebugInfo.SafeStroke == null)
                        {
                            shape.DebugInfo.SafeStroke = polygon.Stroke;
                        }

                        polygon.Stroke = shape.DebugInfo.Custom != null ?
                            ((DebugProps)shape.DebugInfo.Custom).Stroke :
                            shape.DebugInfo.IsActive ? ActiveStroke : 
                            UseOriginal ? polygon.Stroke : 
                            InactiveStroke;
                    }

                    if (mode == ApplyMode.Restore)
                    {
                        if (shape.DebugInfo.SafeStroke != null)
                        {
                            polygon.Stroke = shape.DebugInfo.SafeStroke as Brush;
                        }
                    }
                }
                else
                {
                    if (!(render.ElementFromShape(shape) is Polyline polyline))
                        return;

                    var mode = (ApplyMode)list[0];
                    if (mode == ApplyMode.Prepare)
                    {
                        return;
                    }

                    if (mode == ApplyMode.Update)
                    {
                        if (shape.DebugInfo.SafeStroke == null)
                        {
                            shape.DebugInfo.SafeStroke = polyline.Stroke;
                        }

                        polyline.Stroke = shape.DebugInfo.Custom != null ?
                            ((DebugProps)shape.DebugInfo.Custom).Stroke :
                            shape.DebugInfo.IsActive ? ActiveStroke : 
                            UseOriginal ? polyline.Stroke : 
                            InactiveStroke;
                    }

                    if (mode == ApplyMode.Restore)
                    {
                        if (shape.DebugInfo.SafeStroke != null)
                        {
                            polyline.Stroke = shape.DebugInfo.SafeStroke as Brush;
                        }
                    }
                }
            }

            /// <summary>
            /// Rectangles recolour only their stroke, with the same save-once rule.
            /// </summary>
            public void Visit(RectShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Rectangle rectangle))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    if (shape.DebugInfo.SafeStroke == null)
                    {
                        shape.DebugInfo.SafeStroke = rectangle.Stroke;
                    }

                    rectangle.Stroke = shape.DebugInfo.Custom != null ?
                        ((DebugProps)shape.DebugInfo.Custom).Stroke :
                        shape.DebugInfo.IsActive ? ActiveStroke :
                        UseOriginal ? rectangle.Stroke : 
                        InactiveStroke;
                }

                if (mode == ApplyMode.Restore)
                {
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        rectangle.Stroke = shape.DebugInfo.SafeStroke as Brush;
                    }
                }
            }

            /// <summary>
            /// Text has no stroke, so its foreground is saved and changed; Custom props use
            /// TvForeground, while the other cases use the stroke palette.
            /// </summary>
            public void Visit(TextShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is TextBlock block))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    // Guarded like the strokes, so the first foreground seen is the one Restore
                    // puts back.
                    if (shape.DebugInfo.SafeForeground == null)
                    {
                        shape.DebugInfo.SafeForeground = block.Foreground;
                    }

                    block.Foreground = shape.DebugInfo.Custom != null ?
                        ((DebugProps) shape.DebugInfo.Custom).TvForeground:
                        shape.DebugInfo.IsActive ? ActiveStroke : 
                        UseOriginal ? block.Foreground : 
                        InactiveStroke;
                }

                if (mode == ApplyMode.Restore)
                {
                    if (shape.DebugInfo.SafeForeground != null)
                    {
                        block.Foreground = shape.DebugInfo.SafeForeground as Brush;
                    }
                }
            }

            /// <summary>
            /// Jump destination and jump source shapes are drawn as a Polygon and handled the same
            /// way.
            /// </summary>
            public void Visit(JumpDstShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Polygon polygon))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    if (shape.DebugInfo.SafeStroke == null)
                    {
                        shape.DebugInfo.SafeStroke = polygon.Stroke;
                    }

                    polygon.Stroke = shape.DebugInfo.Custom != null ?
                        ((DebugProps)shape.DebugInfo.Custom).Stroke :
                        shape.DebugInfo.IsActive ? ActiveStroke : 
                        UseOriginal ? polygon.Stroke : 
                        InactiveStroke;
                }

                if (mode == ApplyMode.Restore)
                {
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        polygon.Stroke = shape.DebugInfo.SafeStroke as Brush;
                    }
                }
            }

            public void Visit(JumpSrcShape shape, params object[] list)
            {
                if (!(render.ElementFromShape(shape) is Polygon polygon))
                    return;

                var mode = (ApplyMode)list[0];
                if (mode == ApplyMode.Prepare)
                {
                    return;
                }

                if (mode == ApplyMode.Update)
                {
                    if (shape.DebugInfo.SafeStroke == null)
                    {
                        shape.DebugInfo.SafeStroke = polygon.Stroke;
                    }

                    polygon.Stroke = shape.DebugInfo.Custom != null ?
                        ((DebugProps)shape.DebugInfo.Custom).Stroke :
                        shape.DebugInfo.IsActive ? ActiveStroke :
                        UseOriginal ? polygon.Stroke : 
                        InactiveStroke;
                }

                if (mode == ApplyMode.Restore)
                {
                    if (shape.DebugInfo.SafeStroke != null)
                    {
                        polygon.Stroke = shape.DebugInfo.SafeStroke as Brush;
                    }
                }
            }

            /// <summary>
            /// Buttons get no debug styling.
            /// </summary>
            public void Visit(ButtonWidget shape, params object[] list)
            {
            }
        }

        /// <summary>
        /// Returns null when a shape has no visual, which makes each Visit skip it, and throws when
        /// the visual is not a FrameworkElement.
        /// </summary>
        public FrameworkElement ElementFromShape(Shape shape)
        {
            if (shape.Visual == null) return null;

            switch (shape.Visual)
            {
                case FrameworkElement element:
                    return element;

                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Returns the first selectable shape whose element lies within HitTestLimit of the point,
        /// or null.
        /// </summary>
        public Shape GetShapeFromPoint(double x, double y)
        {
            Shape mHitShape = null;

            // A circle of radius 5 rather than a point, so near misses still count.
            var geometry = new EllipseGeometry(new System.Windows.Point(x, y), HitTestLimit, HitTestLimit);
            VisualTreeHelper.HitTest(_canvas, null, hitTestResult => 
	        {
		        // Always reset hit shape;
		        mHitShape = null;
		        // Results whose element has no Shape as DataContext, or whose shape is not
		        // selectable, leave the result null and the search goes on.
		        var element = hitTestResult.VisualHit as FrameworkElement;
		        if (element?.DataContext != null && element.DataContext is Shape shape && shape.Selectable)
		        {
			        mHitShape = shape;
		        }

		        // Stopping on the first match keeps it; otherwise each result resets the variable,
		        // so a search with no selectable shape ends with null.
		        if (mHitShape != null)
		        {
			        return HitTestResultBehavior.Stop;
		        }

		        return HitTestResultBehavior.Continue;
	        }, new GeometryHitTestParameters(geometry));
            return mHitShape;
        }
    }
}

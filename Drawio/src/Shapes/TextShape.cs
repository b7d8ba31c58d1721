/*
 * Implements a text label shape that keeps its string, font, margin and alignment, and places
 * itself relative to a parent rectangle. When the parent is a JackShape, SizeFromParent uses
 * GetSizeFromParent to place the label inside or outside the parent's edges according to bx and
 * by. It then passes the new rectangle on to the children, as SizeFromGroup also does. Font
 * changes go through Owner.Drawing.GetFont, which is called again after ReplaceResource and
 * PasteTo. The visible size comes from the drawing's TextMeter when one is set.
 */
using Drawio.Media;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Drawio.Shapes
{
    [DataContract]
    public sealed class TextShape : Shape
    {
        /// <summary>
        /// Has no DataMember attribute, so under this DataContract it is not serialized; it starts
        /// as Colors.Transparent.
        /// </summary>
        public Color Background = Colors.Transparent;

        [DataMember(Name = "tx")]
        public string text;     
        [DataMember(Name = "bx")]
        public RelativeHorzAlignment bx;
        [DataMember(Name = "by")]
        public RelativeVertAlignment by;
        [DataMember(Name = "fn")]
        public Font font;
        [DataMember(Name ="mr")]
        public Margin margin;
        [DataMember(Name = "ta")]
        public TextAlignment TextAlignment;
        [DataMember(Name ="td")]
        public TextDecorations TextDecorations;

        public TextShape()
        {
        }

        public TextShape(Page owner, double x, double y, double width, double height, Margin margin):base(owner)
        {
            // The margin is added to the given position here and also stored, because
            // GetSizeFromParent adds it again for later layout; InitPins runs only after position
            // and size are set.
            X = x + margin.x;
            Y = y + margin.y;
            Width = width;
            Height = height;
            this.margin = margin;
            InitPins();
        }

        internal override void Apply(IShapeVisitor visitor, params object[] list)
        {
            visitor.Visit(this, list);
        }

        internal override object CreateUIElement(IElementFactory factory)
        {
            return factory.CreateUIElement(this);
        }
        
        public Rect MarkerBound
        {
            // Widens the box by half a grid step on each side: with GridStep 10, a shape at (20,
            // 30) of size 100x40 gives (15, 25, 110, 50).
            get { double halfStep = Owner.Drawing.GridStep/2;   return new Rect(this.X-halfStep,this.Y-halfStep, this.Width+halfStep*2,this.Height+halfStep*2);}
        }

        internal override void ReplaceResource()
        {
            base.ReplaceResource();           
            // The base resources are replaced first, then the font is swapped for whatever the
            // drawing returns for it.
            font = Owner.Drawing.GetFont(font);            
        }

        internal override Rect Bound
        {                      
            get
            {
                // The null-conditional chain falls back to the stored size when there is no owner,
                // no drawing or no TextMeter; otherwise the measured size is used with this
                // shape's X and Y.
                if(this.Owner?.Drawing?.TextMeter != null)
                {
                    Rect rect = this.Owner.Drawing.TextMeter(text, font);                    
                    rect.X = X;
                    rect.Y = Y;
                    return rect;
                }
                else
                    return new Rect(this.X, this.Y, this.Width, this.Height);
            }
        }

        public Rect GetSizeFromParent(Rect rect)
        {
            Rect newRect = new Rect(X, Y, Width, Height);

            // A selectable label keeps its own rectangle and ignores the parent.
            if (Selectable)
            {
                return newRect;
            }

            // For a parent with X 100 and Right 300, Width 50 and margin.x 4: LeftOut gives 54,
            // LeftIn 104, Center 175, RightIn 254 and RightOut 304. Any other value keeps X.
            switch (bx)
            {
                case RelativeHorzAlignment.LeftOut:
                    newRect.X = rect.X - Width + margin.x;
                    break;
                case RelativeHorzAlignment.LeftIn:
                    newRect.X = rect.X + margin.x;
                    break;
                case RelativeHorzAlignment.Center:
                    // Centering is the only horizontal case that ignores the margin.
                    newRect.X = rect.CenterX - Width / 2;
                    break;
                case RelativeHorzAlignment.RightIn:
                    newRect.X = rect.Right - Width + margin.x;
                    break;
                case RelativeHorzAlignment.RightOut:
                    newRect.X = rect.Right + margin.x;
                    break;
            }
            // Same pattern vertically with rect.Y, CenterY and Bottom; Width and Height are never
            // changed here.
            switch (by)
            {
                case RelativeVertAlignment.TopOut:
                    newRect.Y = rect.Y - Height + margin.y;
                    break;
                case RelativeVertAlignment.TopIn:
                    newRect.Y = rect.Y + margin.y;
                    break;
                case RelativeVertAlignment.Center:
                    newRect.Y = rect.CenterY - Height / 2;
                    break;
                case RelativeVertAlignment.BottomIn:
                    newRect.Y = rect.Bottom - Height + margin.y;
                    break;
                case RelativeVertAlignment.BottomOut:
                    newRect.Y = rect.Bottom + margin.y;
                    break;
            }
            return newRect;
        }

        protected internal override void SizeFromParent(Rect bound)
        {
            // Only a JackShape parent moves the label. Only X and Y are taken, and the children
            // are then placed against the new rectangle.
            if (bound == Rect.NullRect) throw new ArgumentNullException("bound");
            if (this.Parent is JackShape)
            {
                Rect rect = this.GetSizeFromParent(bound);
                this.X = rect.X;
                this.Y = rect.Y;
                this.Childs?.ForEach(shape => shape.SizeFromParent(rect));
            }
        }

        protected internal override void SizeFromGroup(Rect bound, int id,_Point offset, Rect oldBound, _Point center,_Point org)
        {
            // Only the position of the computed rectangle is adopted, and children are then placed
            // against it.
            Rect rect = CalculateSizeFromBound(bound,id,oldBound,offset.x,offset.y,true);
            InitPins();
            X = rect.X;
            Y = rect.Y;
            Childs?.ForEach(shape => shape.SizeFromParent(rect));
        }

        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected)
        {
            // The copy is detached (Owner null) and points back through OriginalShape; pen, fill
            // and font are cloned. SavedIndex keeps the stored index while detached and uses the
            // live _index otherwise.
            ClonedShape = new TextShape()
            {
                X = X,
                Y = Y,
                Width = Width,
                Height = Height,
                Pen = Pen.Clone(),
                Fill = Fill.Clone(),
                Owner = null,
                OriginalShape = this,
                text = text,
                bx = bx,
                by = by,
                Selectable = Selectable,
                font = font.Clone(),
                margin = margin,
                TextAlignment = TextAlignment,
                TextDecorations = TextDecorations,
                SavedIndex = Owner == null ? SavedIndex : _index,
                Data = Data,
                Angle = Angle,
                PinHeadX = PinHeadX,
                PinHeadY = PinHeadY,
                PinX = PinX,
                PinY = PinY
            };
            // The copy joins both fragment lists before its children are copied, so each parent
            // comes before its children in those lists.
            frag.deepList.Add(ClonedShape);
            frag.pastList.Add(ClonedShape);

            Childs?.ForEach(c => ClonedShape.AddChild(c.Copy(frag, selected)));

            return ClonedShape;
        }

        public override void PasteTo(Page newOwner)
        {
            base.PasteTo(newOwner);
            // The font is fetched again through Owner.Drawing, read after base.PasteTo has run.
            this.font = Owner.Drawing.GetFont(font);
        }

        public override void CheckBorders(ref double dx, ref double dy, ref double rx, ref double ry, TextMeter textMeter)
        {
            base.CheckBorders(ref dx,ref dy, ref rx, ref ry, textMeter);
                        
            // Clamps the move rx, ry so that the measured text stays within the owner page.
            Rect rect = textMeter(this.text, this.font);
            if (rx < 0)
                rx = X + rx < 0 ? -X : rx;
            else
            {
                // Rightward: with Owner.Width 500, X 400 and a text width of 80, right is 480 and
                // rx = 30 is cut to 20; dx is then set to 20 as well.
                double right = X + rect.Width;
                rx = right + rx > Owner.Width ? Owner.Width - right : rx;
                if (rx == Owner.Width - right)
                    dx = rx;
            }
            // Vertical clamping works the same way against Owner.Height, but dy is never changed.
            if (ry < 0)
                ry = Y + ry < 0 ? -Y : ry;
            else
            {
                double botton = Y + rect.Height;
                ry = botton + ry > Owner.Height ? Owner.Height - botton : ry;
            }
        }

        public override Font FindFirstFont()
        {
            return font;
        }

        public override void SetupFontForeground(Color value)
        {
            // Each SetupFont method asks the drawing for a font that differs from the current one
            // in one setting only.
            font = Owner.Drawing.GetFont(font.Face, font.Size, value, font.Background, font.Style, font.Weight);
        }
        public override void SetupFontFamily(string value)
        {
            font = Owner.Drawing.GetFont(value, font.Size, font.Foreground, font.Background, font.Style, font.Weight);
        }

        public override void SetupFontSize(double value)
        {
            font = Owner.Drawing.GetFont(font.Face, value, font.Foreground, font.Background, font.Style, font.Weight);
            // After resizing, Width and Height take the re-measured Bound; with no TextMeter,
            // Bound returns the stored size, so the size does not change. InitPins then refreshes
            // the pins.
            Rect rect = this.Bound;
            Width = rect.Width;
            Height = rect.Height;
            InitPins();
        }

        public override void SetupFontStyle(FontStyles style, bool isOn)
        {
            Font ext = this.font;
            FontStyles fontStyle = ext.Style;
            // Sets or clears one flag and keeps the rest: with Bold|Italic, clearing Italic leaves
            // Bold.
            switch (style)
            {
                case FontStyles.Bold:
                    fontStyle = isOn ? fontStyle | FontStyles.Bold : fontStyle & ~FontStyles.Bold;
                    break;
                case FontStyles.Italic:
                    fontStyle = isOn ? fontStyle | FontStyles.Italic : fontStyle & ~FontStyles.Italic;
                    break;
                case FontStyles.Underline:
                    fontStyle =  isOn ? fontStyle | FontStyles.Underline : fontStyle & ~FontStyles.Underline;
                    break;
                case FontStyles.Strike:
                    fontStyle = isOn ? fontStyle | FontStyles.Strike : fontStyle & ~FontStyles.Strike; ;
                    break;
                default:
                    // Normal or any combined value resets the style to Normal.
                    fontStyle = FontStyles.Normal;
                    break;
            }
            font = Owner.Drawing.GetFont(ext.Face, ext.Size, ext.Foreground, ext.Background,fontStyle,ext.Weight);
        }
        public override void FillTextShapes(List<TextShape> list, FontProperties props)
        {
            // Adds itself whatever props says.
            list.Add(this);
        }

        public override void Size(int id, double dx, double dy)
        {
            // The text's size depends on size of the font
            // Use SizeFromParent
        }

        internal override Shape GetRotator()
        {
            // Inside a JackShape the parent's rotator is used, so the label rotates with it.
            if (Parent is JackShape)
            {
                return (Parent as JackShape).GetRotator();
            }
            return base.GetRotator();
        }
    }
}

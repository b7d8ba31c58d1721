/*
 * A widget shape that holds one content shape with border thickness and padding. A page-bound
 * instance starts with thickness 1 and padding 0. Visiting and UI creation dispatch to the
 * ButtonWidget overloads, and copying throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Drawio.Shapes;
using Drawio.Media;

namespace Drawio.Widgets
{
    public class ButtonWidget : Widget
    {
        public ButtonWidget() { }

        public ButtonWidget(Page owner) : base(owner)
        {
            Thickness = new Thickness(1);
            Padding = new Thickness(0);
        }

        [DataMember]
        public Thickness Thickness { get; internal set; }

        [DataMember]
        public Thickness Padding { get; internal set; }

        [DataMember]
        Shape content;

        public Shape Content
        {
            get => content;
            // Content can be assigned only while it is still null. Once it holds a shape, any
            // further assignment throws.
            set
            {
                if (content != null)
                    throw new Exception();

                content = value;
            }
        }

        internal override void Apply(IShapeVisitor visitor, params object[] list)
        => visitor.Visit(this, list);

        internal override object CreateUIElement(IElementFactory factory)
        => factory.CreateUIElement(this);

        public override Shape Copy(PageFragment frag, IEnumerable<Shape> selected) => throw new NotSupportedException();
    }
 }

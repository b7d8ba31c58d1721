using System;
using Drawio.Widgets;

namespace Drawio.Tools
{
    /// <summary>
    /// A tool that adds nothing of its own, so all behaviour comes from Tool. Widgets are not
    /// drawn by hand, so Draw does nothing and the tool has no DrawTool of its own.
    /// </summary>
    internal sealed class WidgetTool : Tool
    {
        public WidgetTool(Driver driver) : base(driver)
        {
        }

        public override Type ShapeType => typeof(ButtonWidget);

        public override DrawTool DrawTool => DrawTool.None;

        public override void Draw(DrawState state, double x, double y)
        {
        }
    }
}

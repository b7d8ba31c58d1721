/*
 * Links the hub shape type to this tool; Draw ignores every state and GetMode reports no edit mode
 * at any point, so hubs are not edited directly here.
 */
using System;
using Drawio.Shapes;

namespace Drawio.Tools {
    internal sealed class HubTool : Tool {
        public HubTool(Driver driver) : base(driver) { }

        public override Type ShapeType => typeof(HubShape);
        public override DrawTool DrawTool => DrawTool.Hub;
        
        public override void Draw(DrawState state, double x, double y) { }

        public override EditMode GetMode(double x, double y) {
            return EditMode.None;
        }
    }
}

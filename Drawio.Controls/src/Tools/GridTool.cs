/*
 * Ties the grid shape type to a grid cursor; Draw ignores every state, so this tool never creates
 * shapes.
 */
using System;
using System.Windows.Input;
using Drawio.Shapes;

namespace Drawio.Tools {
    internal sealed class GridTool : Tool {
        public GridTool(Driver driver) : base(driver) { }

        public override Cursor Cursor => Resource.crGrid;

        public override Type   ShapeType => typeof(GridShape);
        public override DrawTool DrawTool => DrawTool.Grid;

        public override void Draw(DrawState state, double x, double y) { }
    }
}

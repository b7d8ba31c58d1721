/*
 * Visitor contract with one Visit overload for each concrete shape and widget type, so each
 * operation gets its own method per type; any extra arguments travel in the params array.
 */
using Drawio.Shapes;
using Drawio.Widgets;

namespace Drawio {
	public interface IShapeVisitor {
		void Visit(ArcShape shape, params object[] list);
		void Visit(ConnShape shape, params object[] list);
		void Visit(ElliShape shape, params object[] list);
		void Visit(GridShape shape, params object[] list);
		void Visit(GroupShape shape, params object[] list);
		void Visit(HubShape shape, params object[] list);
		void Visit(ImageShape shape, params object[] list);
		void Visit(InvShape shape, params object[] list);
		void Visit(JackShape shape, params object[] list);
		void Visit(LineShape shape, params object[] list);
		void Visit(RectShape shape, params object[] list);
		void Visit(TextShape shape, params object[] list);
		void Visit(JumpDstShape shape, params object[] list);
		void Visit(JumpSrcShape shape, params object[] list);
		void Visit(ButtonWidget shape, params object[] list);
	}
}

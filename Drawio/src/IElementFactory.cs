/*
 * Contract for building one platform object per concrete shape or widget type. Each type has its
 * own overload, so the implementation picked depends on the argument's static type, and the result
 * comes back untyped as object.
 */
using Drawio.Shapes;
using Drawio.Widgets;

namespace Drawio {
	/// <summary>
	/// This interface is used to create the platform native images
	/// </summary>
	public interface IElementFactory {
		object CreateUIElement(ArcShape shape);
		object CreateUIElement(ConnShape shape);
		object CreateUIElement(ElliShape shape);
		object CreateUIElement(GridShape shape);
		object CreateUIElement(GroupShape shape);
		object CreateUIElement(HubShape shape);
		object CreateUIElement(ImageShape shape);
		object CreateUIElement(InvShape shape);
		object CreateUIElement(JackShape shape);
		object CreateUIElement(LineShape shape);
		object CreateUIElement(RectShape shape);
		object CreateUIElement(TextShape shape);
		object CreateUIElement(JumpDstShape shape);
		object CreateUIElement(JumpSrcShape shape);
		object CreateUIElement(ButtonWidget shape);
	}
}

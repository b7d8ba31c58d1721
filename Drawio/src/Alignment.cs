/*
 * Enumerates six alignment targets with fixed values from zero to five.
 */
namespace Drawio {
	public enum Alignment {
		ToLeft = 0,
		ToHorz = 1,
		ToRight = 2,
		ToTop = 3,
		ToVert = 4,
		ToBottom = 5
	}
}

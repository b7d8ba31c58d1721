/*
 * Three grid unit kinds, fixed at the values zero, one and two.
 */
namespace Drawio {
	public enum GridUnitType {
		Auto = 0,
		Pixel = 1,
		Star = 2
	}
}

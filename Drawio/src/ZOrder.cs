/*
 * Four z-order moves: to the front or back, or one step.
 */
namespace Drawio {
	public enum ZOrder {
		ToFront = 0,
		ToBack = 1,
		MoveFront = 2,
		MoveBack = 3
	}
}

/*
 * Declares named movement kinds: none, left-right, up-down and circular.
 */
namespace CubeTest.Components
{
	public enum MovementType
	{
		None,
		LeftRight,
		UpDown,
		Circular
	}
}

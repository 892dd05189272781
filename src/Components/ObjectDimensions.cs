/*
 * Declares object size variants as enum values: normal, wide and tall.
 */
namespace CubeTest.Components
{
	public enum ObjectDimensions
	{
		Normal,
		Wide,
		Tall
	}
}

/*
 * Declares powerup kinds: none, football, cannon ball and plasma ball.
 */
namespace CubeTest.Components
{
	public enum PowerupType
	{
		None,
		Football,
		CannonBall,
		PlasmaBall
	}
}

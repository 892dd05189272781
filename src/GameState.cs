/*
 * Declares game-state values (front end, game) and highscore category values.
 */
namespace CubeTest
{
	public enum GameState
	{
		FrontEnd,
		Game
	}

	public enum HighscoreType
	{
		BestOfTotal,
		LevelBest,
		UserBest
	}

}

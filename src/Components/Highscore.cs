using System;

namespace CubeTest.Components
{
	/// <summary>
	/// One entry of a score list from the site.
	/// </summary>
	public class Highscore
	{
		public string Username { get; set; }
		public int Score { get; set; }
		public DateTime Date { get; set; }
		public int Level { get; set; }
	}
}

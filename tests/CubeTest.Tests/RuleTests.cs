/*
 * Tests game rules through GameRun: stored settings, the high-score grid, the level win rules, the
 * points count and the recorder's reverse replay. Private members are reached with GameRun.Call
 * and GameRun.SetField. Ready sets the level number and calls Setup; Wins then lets the test move
 * cubes, calls MoveComplete and watches LevelComplete. Each check rebuilds its level on the shared
 * run, so earlier changes do not carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CubeTest.Components;
using Tornado;
using Xunit;

namespace CubeTest.Tests
{
	/// <summary>
	/// The rules the jobs rest on: settings, the score table and the replay.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void StorageOverwritesAndKeepsValuesAcrossRuns()
		{
			string instance;
			using (new GameRun())
			{
				Assert.True(Common.IsFirstPlay);
				Assert.Null(StorageHandler.Get("LevelSelect_3"));
				// The second Set overwrites the first, and a later run built with keepSettings
				// reads back true, the same InstanceID and no first play.
				StorageHandler.Set("LevelSelect_3", false);
				StorageHandler.Set("LevelSelect_3", true);
				instance = Common.InstanceID;
			}
			using (new GameRun(keepSettings: true))
			{
				Assert.False(Common.IsFirstPlay);
				Assert.Equal(true, StorageHandler.Get("LevelSelect_3"));
				Assert.Equal(instance, Common.InstanceID);
			}
		}

		[Fact]
		public void ScoreTableRanksTopTenPadsScoresAndMarksThePlayer()
		{
			using (new GameRun())
			{
				Common.Username = "alex";
				// The 12 scores run from 5000 down to 4989, and the player "alex" holds rank 2 at
				// 4999.
				List<Highscore> scores = Enumerable.Range(0, 12).Select(i => new Highscore { Username = (i == 1) ? "alex" : "u" + i, Score = 5000 - i }).ToList();
				Highscores table = new Highscores();
				table.Build(scores);
				List<UIElement> cells = ((Grid)table.FindName("Items")).Children.ToList();
				List<TextBlock> texts = cells.OfType<TextBlock>().ToList();
				List<Border> borders = cells.OfType<Border>().ToList();

				// Only ten rows are drawn, at three cells each (rank, name, score), giving 30
				// texts. The score is padded to 8 digits, texts[27] is the rank cell of row ten,
				// and the player's name (texts[4]) is bold.
				Assert.Equal(30, texts.Count);
				Assert.Equal(new[] { "1", "u0", "00005000" }, texts.Take(3).Select(t => t.Text));
				Assert.Equal("10", texts[27].Text);
				Assert.Equal(FontWeights.Normal, texts[1].FontWeight);
				Assert.Equal(FontWeights.Bold, texts[4].FontWeight);

				// Each cell's border carries its row's background and lies under the cell's text.
				Assert.Equal(30, borders.Count);
				// Rows 0 and 1 differ in colour while rows 0 and 2 match, so row colours
				// alternate.
				Assert.NotEqual(((SolidColorBrush)borders[0].Background).Color, ((SolidColorBrush)borders[3].Background).Color);
				Assert.Equal(((SolidColorBrush)borders[0].Background).Color, ((SolidColorBrush)borders[6].Background).Color);
				Assert.Equal(1, Grid.GetRow(borders[3]));
				Assert.True(cells.IndexOf(borders[0]) < cells.IndexOf(texts[0]));

				// New scores rebuild the table from its first row.
				table.Build(scores.Take(2).ToList());
				Grid items = (Grid)table.FindName("Items");
				// After rebuilding with two scores there are two row definitions, and the first
				// child sits in row 0, so the old rows are gone.
				Assert.Equal(2, items.RowDefinitions.Count);
				Assert.Equal(0, Grid.GetRow((FrameworkElement)items.Children[0]));
			}
		}

		[Fact]
		public void WinRulesOfTheLevels()
		{
			using (GameRun run = new GameRun())
			{
				// A smiley crate on its marker.
				Assert.False(Wins(run, 1, cubes => { }));
				// Y 4 puts the crate on the floor; at Y 12 it sits one crate height higher and
				// does not count.
				Assert.True(Wins(run, 1, cubes => cubes[9].Body.Position = new Vector3(0, 4, 28)));
				Assert.False(Wins(run, 1, cubes => cubes[9].Body.Position = new Vector3(0, 12, 28)));

				// Beyond the line, with its whole body.
				Assert.True(Wins(run, 12, cubes => cubes[2].Body.Position = new Vector3(0, 4, 59)));
				Assert.False(Wins(run, 12, cubes => cubes[2].Body.Position = new Vector3(0, 4, 57)));

				// Crates that must stay while those above them go.
				Assert.False(Wins(run, 6, cubes => { }));
				// The win needs cubes 2, 5 and 8 moved aside while cube 4 keeps its height;
				// dropping cube 4 to Y 4 loses.
				Assert.True(Wins(run, 6, cubes => { cubes[2].Body.Position.Z = 8; cubes[5].Body.Position.Z = 8; cubes[8].Body.Position.Z = 8; }));
				Assert.False(Wins(run, 6, cubes => { cubes[2].Body.Position.Z = 8; cubes[5].Body.Position.Z = 8; cubes[8].Body.Position.Z = 8; cubes[4].Body.Position.Y = 4; }));

				// A score threshold, judged after the last shot.
				Assert.True(Wins(run, 14, cubes => { Common.Shots = 0; Common.Score = 38000; }));
				Assert.False(Wins(run, 14, cubes => { Common.Shots = 1; Common.Score = 38000; }));
				Assert.False(Wins(run, 14, cubes => { Common.Shots = 0; Common.Score = 37999; }));

				// Five spins of the crate: each whole turn of accumulated rotation counts once.
				Assert.True(Wins(run, 13, cubes => Spin(run, cubes[2], 5)));
				Assert.False(Wins(run, 13, cubes => Spin(run, cubes[2], 4)));
				// These reflect the second, four-spin check. Each turn of Spin leaves 1500 - 1440
				// = 60, so exactly one revolution is counted per turn.
				Assert.Equal(4, run.Cubes[2].Revolutions);
				Assert.Equal(60, run.Cubes[2].Body.AccumulatedRotation.Y, 6);
			}
		}

		[Fact]
		public void PointsCountDistanceAndTurnsAndSmallMovesAddUp()
		{
			using (GameRun run = new GameRun())
			{
				Ready(run, 1);
				List<Box> cubes = run.Cubes;
				cubes[9].Body.Position = new Vector3(0, 28, 10);
				cubes[5].Body.Position = new Vector3(0, 12, 1.5);
				cubes[6].Revolutions = 2;
				// Starting from 100, the call returns 1200 for distance and adds 400 for cube 6's
				// two revolutions, then clears Revolutions.
				Common.Score = 100;

				Assert.Equal(1200, (int)GameRun.Call(run.World, "CalculatePoints"));
				Assert.Equal(100 + 1200 + 400, Common.Score);
				Assert.Equal("+1200/400 pts", run.Text("currentPoints"));
				Assert.Equal(0, cubes[6].Revolutions);

				cubes[5].Body.Position = new Vector3(0, 12, 2.5);
				// Moving cube 5 one more unit yields 75, not another 1200.
				Assert.Equal(75, (int)GameRun.Call(run.World, "CalculatePoints"));
			}
		}

		/// <summary>
		/// Builds the level as the page does and checks its win rule once the shot is counted.
		/// </summary>
		private static bool Wins(GameRun run, int level, Action<List<Box>> arrange)
		{
			// Ready must run first, because Setup builds the level whose cubes the test then
			// moves.
			Ready(run, level);
			arrange(run.Cubes);
			bool won = false;
			// The flag changes only if MoveComplete raises LevelComplete.
			run.World.LevelComplete += (s, e) => won = true;
			GameRun.Call(run.World, "MoveComplete");
			return won;
		}

		private static void Ready(GameRun run, int level)
		{
			// _levelNo is set before Setup, so Setup builds the requested level.
			GameRun.SetField(run.Page, "_levelNo", level);
			GameRun.Call(run.Page, "Setup");
		}

		private static void Spin(GameRun run, Box crate, int turns)
		{
			for (int i = 0; i < turns; i++)
			{
				// 1500 is more than the 1440 of one turn, so each call to CheckVelocityChanges
				// counts one revolution.
				crate.Body.AccumulatedRotation.Y = 1500;
				GameRun.Call(run.World, "CheckVelocityChanges");
			}
		}

		[Fact]
		public void RecorderReplaysBackwardsThreeFramesAnUpdate()
		{
			Box box = ObjectFactory.CreateCrate(new Vector3(0, 4, 0), 8, TextureFactory.Crate);
			Recorder recorder = new Recorder();
			bool finished = false;
			recorder.Finished += (s, e) => finished = true;
			// FrameNo is reset so the recording starts from a known frame.
			Common.FrameNo = 0;
			for (int i = 0; i < 4; i++)
			{
				box.Transformation = MatrixUtility.CreateTranslation(i, 0, 0);
				recorder.Add(box);
				recorder.NextFrame();
			}
			recorder.NextFrame();
			recorder.NextFrame();
			Assert.Equal(5, Common.FrameNo);

			// The first Update lands on the offset recorded at i = 1. The second lands on the
			// first recording, raises Finished and ends playback.
			recorder.BeginPlaybackReverse();
			Assert.True(recorder.IsPlaying);
			recorder.Update();
			Assert.Equal(1, box.Transformation.OffsetX);
			Assert.False(finished);
			recorder.Update();
			Assert.Equal(0, box.Transformation.OffsetX);
			Assert.True(finished);
			Assert.False(recorder.IsPlaying);
		}
	}
}

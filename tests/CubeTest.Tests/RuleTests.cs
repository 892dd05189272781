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
				List<Highscore> scores = Enumerable.Range(0, 12).Select(i => new Highscore { Username = (i == 1) ? "alex" : "u" + i, Score = 5000 - i }).ToList();
				Highscores table = new Highscores();
				table.Build(scores);
				List<UIElement> cells = ((Grid)table.FindName("Items")).Children.ToList();
				List<TextBlock> texts = cells.OfType<TextBlock>().ToList();
				List<Border> borders = cells.OfType<Border>().ToList();

				Assert.Equal(30, texts.Count);
				Assert.Equal(new[] { "1", "u0", "00005000" }, texts.Take(3).Select(t => t.Text));
				Assert.Equal("10", texts[27].Text);
				Assert.Equal(FontWeights.Normal, texts[1].FontWeight);
				Assert.Equal(FontWeights.Bold, texts[4].FontWeight);

				// Each cell's border carries its row's background and lies under the cell's text.
				Assert.Equal(30, borders.Count);
				Assert.NotEqual(((SolidColorBrush)borders[0].Background).Color, ((SolidColorBrush)borders[3].Background).Color);
				Assert.Equal(((SolidColorBrush)borders[0].Background).Color, ((SolidColorBrush)borders[6].Background).Color);
				Assert.Equal(1, Grid.GetRow(borders[3]));
				Assert.True(cells.IndexOf(borders[0]) < cells.IndexOf(texts[0]));
			}
		}

		[Fact]
		public void RecorderReplaysBackwardsThreeFramesAnUpdate()
		{
			Box box = ObjectFactory.CreateCrate(new Vector3(0, 4, 0), 8, TextureFactory.Crate);
			Recorder recorder = new Recorder();
			bool finished = false;
			recorder.Finished += (s, e) => finished = true;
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

			recorder.BeginPlaybackReverse();
			Assert.True(recorder.IsPlaying);
			recorder.Update();
			Assert.Equal(1, box.Transformation.OffsetX);
			Assert.True(finished);
			Assert.False(recorder.IsPlaying);
		}
	}
}

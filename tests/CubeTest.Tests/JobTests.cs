/*
 * End-to-end xUnit tests that drive the whole game through GameRun. Each block builds a fresh run
 * with a new score site and, unless told otherwise, a new settings file. It then clicks named
 * elements, advances frames with Plugin.Frames and checks named page elements, private fields read
 * by reflection, Common's static state and the score site. Runs inside a test follow one another,
 * since each one disposes its plugin and site before the next starts. The assembly disables
 * parallel tests because the game keeps static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CubeTest.Components;
using GameSite;
using Tornado;
using Xunit;

namespace CubeTest.Tests
{
	/// <summary>
	/// One test a job, each run from the start as the host runs the game.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void StartShowsFrontEndWithUserMusicScoresAndHangingCrates()
		{
			// The score is seeded before GameRun starts, so the page's first fetch from the site
			// already has a row for bob.
			ScoreSite site = new ScoreSite();
			GameRun.Seed(site, "bob", 1, 4200);
			using (GameRun run = new GameRun("alex", site: site))
			{
				// This waits in real time rather than in frames, because the table only shows once
				// the site has answered over HTTP.
				Assert.True(Plugin.WaitUntil(() => run.Shows("highscoresTableContainer"), TimeSpan.FromSeconds(10)));
				Assert.Equal("alex", run.Text("userLogin"));
				Assert.True(run.Shows("GameFront"));
				Assert.Equal(MediaElementState.Playing, run.Find<MediaElement>("ElementFrontMusic").CurrentState);
				Grid rows = (Grid)((Highscores)run.Find<Border>("highscoresTableContainer").Child).FindName("Items");
				Assert.Contains(rows.Children, c => c is TextBlock && ((TextBlock)c).Text == "bob");

				// The lettered crates hang on their springs under the moving anchors.
				Plugin.Frames(300);
				List<Box> cubes = run.Cubes;
				// After 300 frames to settle, crate 9's height is sampled and sampled again 60
				// frames later. Crates 9 to 17 must still be above 30, and crate 9 must have
				// moved, so the crates both hang and swing.
				double y = cubes[9].Body.Position.Y;
				Plugin.Frames(60);
				for (int i = 9; i < 18; i++)
				{
					Assert.True(cubes[i].Body.Position.Y > 30, "crate " + i + " dropped to " + cubes[i].Body.Position.Y);
				}
				Assert.NotEqual(y, cubes[9].Body.Position.Y);
			}
		}

		[Fact]
		public void StartGameOpensLevelSelectAndBackTileReturns()
		{
			using (GameRun run = new GameRun())
			{
				run.Click("startGame");
				Plugin.Frames(30);
				Assert.True(run.Shows("levelSelect"));
				// An opacity of 1 after 30 frames means the level select's fade-in finished within
				// those frames.
				Assert.Equal(1, run.Find<UIElement>("levelSelect").Opacity);
				Assert.True(run.Find<Button>("LevelSelect_1").IsEnabled);
				Assert.False(run.Find<Button>("LevelSelect_2").IsEnabled);

				// No frames run before the checks, so the back tile returns to the front end at
				// once.
				run.Click("LevelSelect_16");
				Assert.False(run.Shows("levelSelect"));
				Assert.True(run.Shows("GameFront"));
			}
		}

		[Fact]
		public void PickedLevelShowsBriefingBeginStartsItCancelGoesBack()
		{
			using (GameRun run = new GameRun())
			{
				// Unlock(5) stores LevelSelect_4 as completed so tile 5 is enabled; Unlock(2) is
				// needed for the second pick later in this test.
				GameRun.Unlock(5);
				GameRun.Unlock(2);
				run.Click("startGame");
				Plugin.Frames(30);
				run.Click("LevelSelect_5");
				Plugin.Frames(30);
				Assert.True(run.Shows("levelBrief"));
				Assert.False(run.Shows("GameFront"));
				Assert.Equal("Level 5 - Fall Down", run.Text("levelName"));
				Assert.StartsWith("Can you get the single smiley crate", run.Text("levelDescription"));
				Assert.Equal(5, run.World.LevelNo);

				run.Click("beginGame");
				Plugin.Frames(30);
				Assert.False(run.Shows("levelBrief"));
				MediaElement music = run.Find<MediaElement>("ElementGameMusic");
				Assert.Equal(MediaElementState.Playing, music.CurrentState);
				// The volume must rise over 20 frames, so the game music fades in rather than
				// starting at full volume.
				double volume = music.Volume;
				Plugin.Frames(20);
				Assert.True(music.Volume > volume);

				run.Click("menuQuit");
				run.Click("startGame");
				Plugin.Frames(30);
				run.Click("LevelSelect_2");
				Plugin.Frames(30);
				run.Click("cancelGame");
				Assert.True(run.Shows("GameFront"));
				Assert.False(run.Shows("levelBrief"));
				// A cancelled briefing leaves the world at level number 0, the same as the front
				// end.
				Assert.Equal(0, run.World.LevelNo);
			}
		}

		[Fact]
		public void CrossHairFollowsMouseAndClickThrowsTowardsIt()
		{
			using (GameRun run = new GameRun())
			{
				run.Click("startGame");
				Plugin.Frames(30);
				run.Click("LevelSelect_1");
				Plugin.Frames(30);
				// A press while the briefing is open must not throw anything.
				run.PressAt(0, 28, 0);
				Assert.Empty(run.Projectiles);

				run.Click("beginGame");
				Plugin.Frames(30);
				Plugin.MouseMove(400, 300);
				Image target = run.Find<Image>("target");
				Assert.True(run.Shows("target"));
				// A mouse at (400, 300) puts the cross-hair's corner at (384, 284), 16 pixels up
				// and left, the same offset that PressAt adds back.
				Assert.Equal(384, Canvas.GetLeft(target));
				Assert.Equal(284, Canvas.GetTop(target));

				run.PressAt(0, 28, 0);
				Assert.Equal("x2", run.Text("remainingShots"));
				Vector3 v = run.Projectiles.Single().Body.Velocity;
				// For a target straight ahead at x 0, the ball leaves at 95 along Z, with no
				// sideways part and a rise of 0.037 per unit forward.
				Assert.Equal(95, v.Z, 6);
				Assert.Equal(0, v.X / v.Z, 6);
				Assert.Equal(3.7 / 100, v.Y / v.Z, 6);

				// A second press while the first ball is in flight adds no projectile and leaves
				// two shots.
				run.PressAt(0, 28, 0);
				Assert.Single(run.Projectiles);
				Assert.Equal(2, Common.Shots);
			}
		}

		[Fact]
		public void ShotPlaysOutToPointsLightsTheMarkerAndPowerUpsChangeTheWeapon()
		{
			using (GameRun run = new GameRun())
			{
				run.Begin(1);
				run.PressAt(0, 42, 0);
				// The shot is traced in stages: bullet time within 100 frames, then the "+n/m pts"
				// text within 600 frames, at which point every cube must be asleep.
				Assert.True(GameRun.FramesUntil(() => Stage.IsBulletTime, 100));
				Assert.True(GameRun.FramesUntil(() => run.Shows("currentPoints"), 600));
				Assert.Matches(@"^\+\d+/\d+ pts$", run.Text("currentPoints"));
				Assert.All(run.Cubes, c => Assert.False(c.Body.IsAwake));
				Assert.True(Common.Score > 0);
				// The total is padded to six digits; for example, a score of 420 shows as
				// "000420".
				Assert.Equal(Common.Score.ToString().PadLeft(6, '0'), run.Text("totalScore"));

				Assert.True(GameRun.FramesUntil(() => run.Shows("levelBrief"), 100));
				// The first entry of the world's _misc list is the landing marker; a completed
				// level lights it with the success image.
				Face marker = ((List<Face>)GameRun.Field(run.World, "_misc"))[0];
				Assert.True(marker.IsHighlighted);
				Assert.Equal("images/landSuccessMarker.png", ((BitmapImage)((Image)marker.Content).Source).UriSource.ToString());
			}
			using (GameRun run = new GameRun())
			{
				run.Begin(3);
				run.PressAt(0, 50, 30);
				// On level 3 a throw towards (0, 50, 30) picks up a power-up: the shots go to 4
				// and the weapon image becomes ball2.
				Assert.True(GameRun.FramesUntil(() => Common.Shots == 4, 200));
				Assert.Equal("x4", run.Text("remainingShots"));
				Assert.Equal("images/ball2.png", ((BitmapImage)run.Find<Image>("currentWeapon").Source).UriSource.ToString());
			}
			using (GameRun run = new GameRun())
			{
				// The ball knocks the crate it hits out of the stack, the level's second box too.
				run.Begin(5);
				Vector3 start = new Vector3(run.Cubes[1].Body.Position);
				run.PressAt(0, 18, -10);
				// Success means crate 1 has moved more than 4 units from its start within 300
				// frames.
				Assert.True(GameRun.FramesUntil(() => Common.GetDistanceBetweenPoints(run.Cubes[1].Body.Position, start) > 4, 300));
			}
		}

		[Fact]
		public void LevelEndsCompleteWithProgressStoredOrFailedWhenShotsRunOut()
		{
			using (GameRun run = new GameRun())
			{
				run.Begin(1);
				run.Shoot(0, 42, 0);
				Assert.StartsWith("Well done, you completed the level with a score of " + Common.Score.ToString().PadLeft(6, '0'), run.Text("levelDescription"));
				Assert.True(run.Shows("nextLevel"));
				Assert.True(run.Shows("retryLevel"));
				// A completed level stores its own key as true; the failed level 5 below leaves
				// its key unset, so Get returns null.
				Assert.Equal(true, StorageHandler.Get("LevelSelect_1"));
			}
			using (GameRun run = new GameRun())
			{
				run.Begin(5);
				// This throw goes far to the side of the stack, so the only shot misses and the
				// level fails.
				run.Shoot(-60, 10, 0);
				Assert.StartsWith("Oh, too bad you failed this level.", run.Text("levelDescription"));
				Assert.True(run.Shows("retryAfterFailLevel"));
				Assert.True(run.Shows("quitLevel"));
				Assert.False(run.Shows("nextLevel"));
				Assert.Null(StorageHandler.Get("LevelSelect_5"));
			}
		}

		[Fact]
		public void RetryReplaysBackwardsAndResetsNextGoesOnAndTheLastLevelEndsTheGame()
		{
			using (GameRun run = new GameRun())
			{
				run.Begin(5);
				run.Shoot(0, 38, -10);
				Box top = run.Cubes[3];
				GameWorld played = run.World;
				// Crate 3 must have fallen below 10 before the retry. During the replay it rises
				// above 20 while the same world stays in place, and only afterwards is a new world
				// built.
				Assert.True(top.Transformation.OffsetY < 10);
				run.Click("retryAfterFailLevel");
				Assert.True(GameRun.FramesUntil(() => top.Transformation.OffsetY > 20, 300));
				Assert.Same(played, run.World);
				Assert.True(GameRun.FramesUntil(() => run.World != played, 600));
				Assert.Equal(1, Common.Shots);
				// The fresh world puts crate 3 back at height 28 with one shot and a zero score,
				// and the level starts without its briefing.
				Assert.Equal(28, run.Cubes[3].Body.Position.Y);
				Assert.Equal(0, Common.Score);
				Plugin.Frames(30);
				Assert.False(run.Shows("levelBrief"));
			}
			using (GameRun run = new GameRun())
			{
				run.Begin(1);
				run.Shoot(0, 42, 0);
				run.Click("nextLevel");
				Plugin.Frames(30);
				Assert.Equal("Level 2 - Double Trouble", run.Text("levelName"));
				Assert.True(run.Shows("beginGame"));
				Assert.Equal(2, run.World.LevelNo);

				// Calling the page's completion handler and setting _levelNo to 15 makes nextLevel
				// act as it would after the last level, without playing every level.
				GameRun.Call(run.Page, "_world_LevelComplete", run.World, EventArgs.Empty);
				GameRun.SetField(run.Page, "_levelNo", 15);
				run.Click("nextLevel");
				Assert.StartsWith("Congratulations you have completed all the levels", run.Text("levelDescription"));
				run.Click("closeDialog");
				Assert.True(run.Shows("GameFront"));
			}
		}

		[Fact]
		public void ScoresComeFromTheSiteAndANewScoreIsSentAndShown()
		{
			ScoreSite site = new ScoreSite();
			GameRun.Seed(site, "bob", 2, 2500);
			using (GameRun run = new GameRun("alex", site: site))
			{
				Dictionary<HighscoreType, List<Highscore>> lists = (Dictionary<HighscoreType, List<Highscore>>)GameRun.Field(run.Page, "_highscores");
				// Startup is complete once all three lists have arrived and the level-best and
				// user-best lists hold 15 entries each.
				Assert.True(Plugin.WaitUntil(() => lists.Count == 3 && lists[HighscoreType.LevelBest].Count == 15 && lists[HighscoreType.UserBest].Count == 15, TimeSpan.FromSeconds(10)));
				GameRun.Unlock(2);
				run.Click("startGame");
				run.Click("LevelSelect_2");
				Assert.Equal("002500", run.Text("levelBest"));
				Assert.Equal("bob", run.Text("levelBestBy"));
				// Picking a level counts one game play on the site.
				Assert.True(Plugin.WaitUntil(() => site.GamePlays == 1, TimeSpan.FromSeconds(10)));
				run.Click("cancelGame");

				run.Begin(1);
				run.Shoot(0, 42, 0);
				Assert.Equal("Your score has been submitted.", run.Text("levelDescription2"));
				// After alex's level 1 score is sent, the briefing shows it as the level best by
				// alex, and it then appears in the site's total list and in the table.
				Assert.Equal(Common.Score.ToString().PadLeft(6, '0'), run.Text("levelBest"));
				Assert.Equal("alex", run.Text("levelBestBy"));
				Assert.True(Plugin.WaitUntil(() => lists[HighscoreType.BestOfTotal].Any(h => h.Username == "alex" && h.Score == Common.Score), TimeSpan.FromSeconds(10)));
				Grid rows = (Grid)((Highscores)run.Find<Border>("highscoresTableContainer").Child).FindName("Items");
				Assert.Contains(rows.Children, c => c is TextBlock && ((TextBlock)c).Text == "alex");
			}
			// With no user, no "un" init param is sent; the page shows Guest, still reports the
			// play, but submits no score, so TotalScores holds no score entry.
			using (GameRun run = new GameRun(null))
			{
				Assert.Equal("Guest", run.Text("userLogin"));
				run.Begin(1);
				run.Shoot(0, 42, 0);
				Assert.Equal("Please login to save your scores.", run.Text("levelDescription2"));
				Assert.True(Plugin.WaitUntil(() => run.Site.GamePlays == 1, TimeSpan.FromSeconds(10)));
				Assert.DoesNotContain("<s ", GameRun.Fetch(run.Site, "TotalScores"));
			}
		}

		[Fact]
		public void MenuSwitchesFullScreenSoundAndMusicKeptAcrossRuns()
		{
			using (GameRun run = new GameRun())
			{
				run.Click("menuFullSize");
				Assert.True(Application.Current.Host.Content.IsFullScreen);
				Assert.True(run.Shows("menuNormalSize"));
				run.Click("menuNormalSize");
				Assert.False(Application.Current.Host.Content.IsFullScreen);

				run.Click("menuSoundOn");
				Assert.False(Common.IsSfxEnabled);
				Assert.True(run.Shows("menuSoundOff"));

				run.Click("menuMusicOn");
				Assert.Equal(0, run.Find<MediaElement>("ElementFrontMusic").Volume);
			}
			// The second run keeps the first run's settings file, so music and sound stay off and
			// the front music is not playing; turning music back on sets the volume to 0.5.
			using (GameRun run = new GameRun(keepSettings: true))
			{
				Assert.True(run.Shows("menuMusicOff"));
				Assert.False(Common.IsSfxEnabled);
				MediaElement music = run.Find<MediaElement>("ElementFrontMusic");
				Assert.Equal(0, music.Volume);
				Assert.NotEqual(MediaElementState.Playing, music.CurrentState);

				run.Click("menuMusicOff");
				Assert.True(Common.IsMusicEnabled);
				Assert.Equal(0.5, music.Volume);
			}
		}

		[Fact]
		public void MenuHelpRestartAndQuitActOnTheLevel()
		{
			using (GameRun run = new GameRun())
			{
				// On the front end the quit item cannot be clicked, so Plugin.Click returns false.
				Assert.False(Plugin.Click("menuQuit"));
				run.Begin(1);
				run.Click("menuHelp");
				Plugin.Frames(30);
				Assert.True(run.Shows("closeDialog"));
				Assert.False(run.Shows("beginGame"));
				Assert.Equal("Level 1 - Knock Off", run.Text("levelName"));
				run.Click("closeDialog");
				Plugin.Frames(30);
				Assert.False(run.Shows("levelBrief"));

				run.PressAt(0, 28, 0);
				Plugin.Frames(20);
				Assert.Equal(2, Common.Shots);
				run.Click("menuRestart");
				// After one throw, a restart brings the shots back to 3 within 600 frames and
				// removes the ball in flight.
				Assert.True(GameRun.FramesUntil(() => Common.Shots == 3, 600));
				Assert.Empty(run.Projectiles);

				run.Click("menuQuit");
				Assert.True(run.Shows("GameFront"));
				Assert.Equal(0, run.World.LevelNo);
			}
		}

		[Fact]
		public void MoreGamesOpensTheListAndErrorsAreReportedToThePage()
		{
			using (GameRun run = new GameRun())
			{
				run.Click("moreGames");
				Assert.StartsWith("Navigate", Plugin.PageRequests.Single());
			}

			// A site whose answers are broken: the error the page's reader throws reaches the page.
			HttpListener broken = new HttpListener();
			// A ScoreSite is created and disposed only to obtain a free loopback address for the
			// listener.
			ScoreSite port = new ScoreSite();
			Uri address = port.Address;
			port.Dispose();
			broken.Prefixes.Add(address.ToString());
			broken.Start();
			Task.Run(() =>
			{
				while (broken.IsListening)
				{
					HttpListenerContext context = broken.GetContext();
					// Every answer carries a date attribute that is not a date; the run passes
					// once the page receives a request naming an unhandled error.
					byte[] body = Encoding.UTF8.GetBytes("<scores><s user=\"bob\" date=\"never\" score=\"1\" level=\"1\"/></scores>");
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});
			using (GameRun run = new GameRun(source: address))
			{
				Assert.True(Plugin.WaitUntil(() => Plugin.PageRequests.Any(r => r.Contains("Unhandled Error")), TimeSpan.FromSeconds(10)));
			}
			// The listener is closed only after the run is disposed, so the page can reach it for
			// the whole run.
			broken.Close();
		}
	}
}

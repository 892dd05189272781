using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using CubeTest;
using CubeTest.Components;
using GameSite;
using Tornado;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CubeTest.Tests
{
	/// <summary>
	/// Starts the game as the host does: a score site on loopback, App in the plugin stand-in with
	/// init params, settings in a file of this run.
	/// </summary>
	internal sealed class GameRun : IDisposable
	{
		public static readonly string Settings = Path.Combine(Path.GetTempPath(), "cubetest-tests-" + Environment.ProcessId + ".txt");
		private static readonly HttpClient Client = new HttpClient();

		public ScoreSite Site;
		public MainPage Page;

		public GameRun(string user = "alex", bool keepSettings = false, ScoreSite site = null, Uri source = null)
		{
			Environment.SetEnvironmentVariable("SL_STORAGE", Settings);
			if (!keepSettings)
			{
				File.Delete(Settings);
			}
			// A new page load starts the game's static state afresh.
			Common.Username = string.Empty;
			Stage.IsBulletTime = false;
			Stage.BulletTimeHasRun = false;
			Stage.SimulationSpeed = 1;
			typeof(Stage).GetField("_simulationSpeedDir", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0.0);
			this.Site = site ?? new ScoreSite();
			Dictionary<string, string> initParams = new Dictionary<string, string>();
			if (user != null)
			{
				initParams["un"] = user;
			}
			Plugin.Start(() => new App(), source ?? this.Site.Address, initParams);
			this.Page = (MainPage)Application.Current.RootVisual;
		}

		public T Find<T>(string name)
		{
			return (T)this.Page.FindName(name);
		}

		public string Text(string name)
		{
			return this.Find<TextBlock>(name).Text;
		}

		public bool Shows(string name)
		{
			return this.Find<UIElement>(name).Visibility == Visibility.Visible;
		}

		public GameWorld World
		{
			get { return (GameWorld)Field(this.Page, "_world"); }
		}

		public List<Box> Cubes
		{
			get { return (List<Box>)Field(this.World, "_cubes"); }
		}

		public List<Sphere> Projectiles
		{
			get { return (List<Sphere>)Field(this.World, "_projectiles"); }
		}

		public void Click(string name)
		{
			Assert.True(Plugin.Click(name), name + " could not be clicked");
		}

		/// <summary>
		/// Marks the level before this one completed, as playing it would.
		/// </summary>
		public static void Unlock(int level)
		{
			StorageHandler.Set("LevelSelect_" + (level - 1), true);
		}

		/// <summary>
		/// Picks the level from the level select and closes its briefing with Begin.
		/// </summary>
		public void Begin(int level)
		{
			Unlock(level);
			this.Click("startGame");
			Plugin.Frames(30);
			this.Click("LevelSelect_" + level);
			Plugin.Frames(30);
			this.Click("beginGame");
			Plugin.Frames(30);
		}

		/// <summary>
		/// Presses where the world point shows on the screen, allowing for the cross-hair offset
		/// the page takes off the click.
		/// </summary>
		public void PressAt(double x, double y, double z)
		{
			Vector3 p = MatrixUtility.TransformTo2D(MatrixUtility.CreateTranslation(x, y, z), Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);
			Plugin.MouseMove(p.X + 16, p.Y + 16);
			Plugin.MouseDown(p.X + 16, p.Y + 16);
		}

		/// <summary>
		/// Throws at the world point and plays the shot out until the page's dialog shows.
		/// </summary>
		public void Shoot(double x, double y, double z)
		{
			this.PressAt(x, y, z);
			Assert.True(FramesUntil(() => this.Shows("levelBrief"), 1500), "the shot never ended");
		}

		/// <summary>
		/// Runs frames until the condition holds; false if it never does.
		/// </summary>
		public static bool FramesUntil(Func<bool> condition, int limit)
		{
			for (int i = 0; i < limit; i++)
			{
				if (condition())
				{
					return true;
				}
				Plugin.Frames(1);
			}
			return condition();
		}

		public static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		public static void SetField(object o, string name, object value)
		{
			o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
		}

		public static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		/// <summary>
		/// Registers a score on the site as the game does, with its key.
		/// </summary>
		public static void Seed(ScoreSite site, string user, int level, int score)
		{
			int key = (score * user.Length * 5) >> 3;
			FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string>
			{
				{ "username", user }, { "gamePageID", "489" }, { "score", score.ToString() }, { "key", key.ToString() }, { "level", level.ToString() }
			});
			Client.PostAsync(new Uri(site.Address, "game-actions/RegisterHighscore"), form).Result.EnsureSuccessStatusCode();
		}

		/// <summary>
		/// Asks the site for one of its lists, as the page asks for it.
		/// </summary>
		public static string Fetch(ScoreSite site, string list)
		{
			FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string> { { "gamePageID", "489" }, { "level", "-1" } });
			return Client.PostAsync(new Uri(site.Address, "game-actions/" + list), form).Result.Content.ReadAsStringAsync().Result;
		}

		public void Dispose()
		{
			Plugin.Stop();
			this.Site.Dispose();
		}
	}
}

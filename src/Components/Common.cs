using System;
using System.Windows;
using System.Windows.Controls;
using Tornado;

namespace CubeTest.Components
{
	/// <summary>
	/// Game-wide state and services: shots and score, the player, settings kept in storage, the
	/// physics tuning the levels set, sounds and music, level names and small helpers.
	/// </summary>
	public static class Common
	{
		public static int Shots = 0;
		public static int Score = 0;
		public static int FrameNo = 0;
		public static string Username = string.Empty;
		public static string InstanceID = string.Empty;
		public static bool IsFirstPlay = false;
		public static bool IsLightingEnabled = true;

		/// <summary>
		/// Negative, so bodies fall; anchors set Acceleration.Y = -Gravity to float up.
		/// </summary>
		public static double Gravity = -9.81;

		/// <summary>
		/// Per-level settling tuning read by GameWorld.UpdateGroups.
		/// </summary>
		public static double LowGroupMotion = 0.2;
		public static double LowGroupMotionScaler = 0.18;

		/// <summary>
		/// How much a unit of height weighs against a unit of depth in the faces' z-order.
		/// </summary>
		public static double ZIndexYMultipler = 2;

		public static Random Random = new Random();

		/// <summary>
		/// Holds one MediaElement per sound played, named by its file.
		/// </summary>
		public static Canvas SoundsCanvas = null;

		private static string[] _levelNames = new string[]
		{
			"Front End", "Knock Off", "Double Trouble", "Simples", "Swinging Block", "Fall Down", "Stay Put", "Swings",
			"Tricky One", "Behind The Stack", "Heavy Blocks", "Plasma", "Over The Line", "Spin", "Points", "Final Task"
		};

		/// <summary>
		/// On unless switched off; kept under StorageHandler.MusicEnabledName.
		/// </summary>
		public static bool IsMusicEnabled
		{
			get { return (bool)(StorageHandler.Get(StorageHandler.MusicEnabledName) ?? true); }
			set { StorageHandler.Set(StorageHandler.MusicEnabledName, value); }
		}

		/// <summary>
		/// On unless switched off; kept under StorageHandler.SfxEnabledName.
		/// </summary>
		public static bool IsSfxEnabled
		{
			get { return (bool)(StorageHandler.Get(StorageHandler.SfxEnabledName) ?? true); }
			set { StorageHandler.Set(StorageHandler.SfxEnabledName, value); }
		}

		/// <summary>
		/// The site the plugin loaded the game from, ending in a slash.
		/// </summary>
		public static string WebsiteURL
		{
			get { return new Uri(Application.Current.Host.Source, "/").ToString(); }
		}

		public static string MusicWebsiteURL
		{
			get { return WebsiteURL; }
		}

		/// <summary>
		/// Restarts the sound's own MediaElement, creating it on first use.
		/// </summary>
		public static void PlaySound(string name)
		{
			if (!IsSfxEnabled || SoundsCanvas == null)
			{
				return;
			}

			MediaElement sound = null;
			foreach (UIElement child in SoundsCanvas.Children)
			{
				if (child is MediaElement && ((MediaElement)child).Name == name)
				{
					sound = (MediaElement)child;
				}
			}
			if (sound == null)
			{
				sound = new MediaElement { Name = name, AutoPlay = false, Source = new Uri(WebsiteURL + "sounds/" + name, UriKind.Absolute) };
				SoundsCanvas.Children.Add(sound);
			}
			sound.Stop();
			sound.Play();
		}

		public static void PlayClickSound()
		{
			PlaySound("click.mp3");
		}

		/// <summary>
		/// Plays the track from its start when music is on.
		/// </summary>
		public static void PlayMusic(MediaElement music)
		{
			if (IsMusicEnabled)
			{
				music.Position = TimeSpan.Zero;
				music.Play();
			}
		}

		public static string GetLevelName(int levelNo)
		{
			if (levelNo < 0 || levelNo >= _levelNames.Length)
			{
				return "Level " + levelNo.ToString();
			}
			return "Level " + levelNo.ToString() + " - " + _levelNames[levelNo];
		}

		/// <summary>
		/// Brings an angle in degrees into [0, 360).
		/// </summary>
		public static double NormalizeAngle(double angle)
		{
			angle %= 360;
			return (angle < 0) ? angle + 360 : angle;
		}

		public static double GetDistanceBetweenPoints(Vector3 a, Vector3 b)
		{
			double x = a.X - b.X;
			double y = a.Y - b.Y;
			double z = a.Z - b.Z;
			return Math.Sqrt(x * x + y * y + z * z);
		}

		public static void Debug(string message)
		{
			System.Diagnostics.Debug.WriteLine(message);
		}
	}
}

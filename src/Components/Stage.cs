/*
 * Holds global scene state: the camera, edit and browse flags, and a simulation speed that bullet
 * time slows and restores. BeginBulletTime sets the speed to 0.3 with a step of -0.01 and starts a
 * camera move chosen by level. Update adds the step once per call and clamps the result. At 0.1
 * the step flips to +0.01, and at 1 it stops. Update needs Camera to be set.
 */
using System.Windows;
using CubeTest.Components;
using Tornado;
using System.Windows.Controls;

namespace CubeTest.Components
{
	public static class Stage
	{
		public static Camera Camera { get; set; }
		public static bool EditMode { get; set; }
		public static bool BrowseMode { get; set; }
		/// <summary>
		/// Amount added to SimulationSpeed on each Update; zero means the speed holds steady.
		/// </summary>
		private static double _simulationSpeedDir = 0;
		public static bool IsBulletTime = false;
		public static bool IsSimulationEnabled = true;
		public static double SimulationSpeed = 1;
		public static bool BulletTimeHasRun = false;

		/// <summary>
		/// The stage starts in edit mode.
		/// </summary>
		static Stage()
		{
			EditMode = true;
		}

		public static void BeginBulletTime(int level)
		{
			IsBulletTime = true;
			Stage.SimulationSpeed = 0.3f;
			_simulationSpeedDir = -0.01f;
			BulletTimeHasRun = true;

			// Each level from 1 to 15 passes its own camera arguments. Any other level still slows
			// the simulation but leaves the camera alone.
			switch (level)
			{
				case 1:
					Stage.Camera.BeginBulletTime(3, 100, 0);
					break;
				case 2:
					Stage.Camera.BeginBulletTime(3.3f, 100, 70);
					break;
				case 3:
					Stage.Camera.BeginBulletTime(3, 100, 80);
					break;
				case 4:
					Stage.Camera.BeginBulletTime(3, 100, 90);
					break;
				case 5:
					Stage.Camera.BeginBulletTime(3.65f, 100, -30);
					break;
				case 6:
					Stage.Camera.BeginBulletTime(3, 100, -30);
					break;
				case 7:
					Stage.Camera.BeginBulletTime(3, 100, 70);
					break;
				case 8:
					Stage.Camera.BeginBulletTime(3.65f, 100, -30);
					break;
				case 9:
					Stage.Camera.BeginBulletTime(3, 100, 70);
					break;
				case 10:
					Stage.Camera.BeginBulletTime(3f, 100, 0);
					break;
				case 11:
					Stage.Camera.BeginBulletTime(3, 100, 120);
					break;
				case 12:
					Stage.Camera.BeginBulletTime(3, 100, 80);
					break;
				case 13:
					Stage.Camera.BeginBulletTime(2.5f, 100, 110);
					break;
				case 14:
					Stage.Camera.BeginBulletTime(3, 100, 90);
					break;
				case 15:
					Stage.Camera.BeginBulletTime(2.8f, 100, 110, -0.3f);
					break;
				default:
					break;
			}
			
		}

		/// <summary>
		/// Only starts the climb back to full speed. IsBulletTime stays set.
		/// </summary>
		public static void EndBulletTime()
		{
			_simulationSpeedDir = 0.01f;
		}

		public static void Update()
		{
			SimulationSpeed += _simulationSpeedDir;
			// Starting at 0.3, about 20 falling steps reach this floor, and then the speed climbs
			// again.
			if (SimulationSpeed < 0.1)
			{
				SimulationSpeed = 0.1;
				_simulationSpeedDir = 0.01;
			}

			// From 0.1, about 90 rising steps reach 1, where the speed stops changing.
			if (SimulationSpeed > 1)
			{
				SimulationSpeed = 1;
				_simulationSpeedDir = 0;
			}

			Stage.Camera.Update();
		}

		public static Size Dimensions { get; set; }

		public static bool Enable60fps { get; set; }
	}
}

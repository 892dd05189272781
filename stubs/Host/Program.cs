// Stand-in for the browser and its plugin: starts the game with init params and a site (the in-memory
// site unless --site is given), runs its frames in real time and takes commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using GameSite;

namespace Host
{
	/// <summary>
	/// Host [--site URL] [key=value ...]; then one command a line: move X Y, press X Y, click NAME,
	/// frames N, show, resize W H, quit.
	/// </summary>
	public static class Program
	{
		private static readonly TimeSpan FrameTime = TimeSpan.FromSeconds(1.0 / 60);

		public static int Main(string[] args)
		{
			Dictionary<string, string> initParams = new Dictionary<string, string>();
			Uri address = null;
			for (int i = 0; i < args.Length; i++)
			{
				int equals = args[i].IndexOf('=');
				if (args[i] == "--site" && i + 1 < args.Length)
				{
					address = new Uri(args[++i], UriKind.Absolute);
				}
				else if (equals > 0)
				{
					initParams[args[i].Substring(0, equals)] = args[i].Substring(equals + 1);
				}
				else
				{
					Console.Error.WriteLine("usage: Host [--site URL] [key=value ...]");
					return 2;
				}
			}

			ScoreSite site = null;
			if (address == null)
			{
				site = new ScoreSite();
				address = site.Address;
			}
			Console.WriteLine("site " + address);

			Plugin.Start(() => new CubeTest.App(), address, initParams);
			Plugin.Resize(800, 600);

			BlockingCollection<string> commands = new BlockingCollection<string>();
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
				{
					commands.Add(line);
				}
				commands.Add("quit");
			});
			reader.IsBackground = true;
			reader.Start();

			Stopwatch clock = Stopwatch.StartNew();
			TimeSpan next = TimeSpan.Zero;
			int framesToWait = 0;
			int pageRequestsShown = 0;
			bool running = true;
			while (true)
			{
				string command;
				while (running && framesToWait == 0 && commands.TryTake(out command))
				{
					running = Run(command, ref framesToWait);
				}
				if (!running)
				{
					break;
				}

				Plugin.Frames(1);
				if (framesToWait > 0)
				{
					framesToWait--;
				}
				IReadOnlyList<string> pageRequests = Plugin.PageRequests;
				for (; pageRequestsShown < pageRequests.Count; pageRequestsShown++)
				{
					Console.WriteLine("page: " + pageRequests[pageRequestsShown]);
				}

				next += FrameTime;
				TimeSpan ahead = next - clock.Elapsed;
				if (ahead > TimeSpan.Zero)
				{
					Thread.Sleep(ahead);
				}
				else if (ahead < -FrameTime)
				{
					next = clock.Elapsed;
				}
			}

			Plugin.Stop();
			if (site != null)
			{
				site.Dispose();
			}
			return 0;
		}

		/// <summary>
		/// Runs one command line; false once it is quit.
		/// </summary>
		private static bool Run(string line, ref int framesToWait)
		{
			string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
			if (words.Length == 0)
			{
				return true;
			}
			try
			{
				switch (words[0])
				{
					case "move":
						Plugin.MouseMove(Number(words[1]), Number(words[2]));
						break;
					case "press":
						Plugin.MouseMove(Number(words[1]), Number(words[2]));
						Plugin.MouseDown(Number(words[1]), Number(words[2]));
						break;
					case "click":
						if (!Plugin.Click(words[1]))
						{
							Console.WriteLine("no such button or not clickable: " + words[1]);
						}
						break;
					case "frames":
						framesToWait = Math.Max(0, int.Parse(words[1], CultureInfo.InvariantCulture));
						break;
					case "show":
						Console.Write(Plugin.Describe());
						break;
					case "resize":
						Plugin.Resize(Number(words[1]), Number(words[2]));
						break;
					case "quit":
						return false;
					default:
						Console.WriteLine("unknown command: " + line.Trim());
						break;
				}
			}
			catch (Exception e) when (e is FormatException || e is OverflowException || e is IndexOutOfRangeException)
			{
				Console.WriteLine("bad command: " + line.Trim());
			}
			return true;
		}

		private static double Number(string word)
		{
			return double.Parse(word, CultureInfo.InvariantCulture);
		}
	}
}

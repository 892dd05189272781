// Stand-in for the Silverlight browser plugin: starts the application, runs its clock and dispatcher, delivers input and describes the screen as text.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace System.Windows
{
	/// <summary>
	/// The plugin's part, for a console host and for tests: one UI thread (the caller's) and one
	/// clock advanced by Frames. Every call into application code goes through one guard that
	/// reports an exception to Application.UnhandledException first and rethrows it unless a
	/// handler set Handled.
	/// </summary>
	public static class Plugin
	{
		private static double _seconds;

		/// <summary>The plugin clock: time advanced by Frames since Start.</summary>
		public static TimeSpan Now => Storyboard.Now;

		/// <summary>What the page was asked (Eval: script, Navigate: address), in order.</summary>
		public static IReadOnlyList<string> PageRequests
		{
			get
			{
				lock (HtmlPage.Requests)
				{
					return HtmlPage.Requests.ToArray();
				}
			}
		}

		/// <summary>
		/// Forgets any previous start, makes the calling thread the UI thread, creates the
		/// application, sets Host.Source, raises Startup with the init params, gives the root
		/// visual 800x600 and pumps the dispatcher once.
		/// </summary>
		public static Application Start(Func<Application> create, Uri source, IDictionary<string, string> initParams)
		{
			Storyboard.Reset();
			_seconds = 0;
			Dispatcher.Instance.Reset();
			lock (HtmlPage.Requests)
			{
				HtmlPage.Requests.Clear();
			}
			Application.Forget();
			IsolatedStorageSettings.Forget();

			Application app = null;
			Guard(() => app = create());
			if (app == null)
			{
				throw new InvalidOperationException("The application could not be created.");
			}
			app.Host.Source = source;
			StartupEventArgs args = new StartupEventArgs { InitParams = new Dictionary<string, string>(initParams ?? new Dictionary<string, string>()) };
			Guard(() => app.RaiseStartup(args));
			Resize(800, 600);
			Pump();
			return app;
		}

		/// <summary>Sets the plugin's size and raises SizeChanged on the root visual and on its content.</summary>
		public static void Resize(double width, double height)
		{
			Application app = Current();
			Size size = new Size(width, height);
			app.Host.Content.ActualWidth = width;
			app.Host.Content.ActualHeight = height;
			FrameworkElement root = app.RootVisual as FrameworkElement;
			if (root != null)
			{
				Guard(() => root.RaiseSizeChanged(size));
				foreach (UIElement child in root.VisualChildren)
				{
					if (child is FrameworkElement content)
					{
						Guard(() => content.RaiseSizeChanged(size));
					}
				}
			}
		}

		/// <summary>Runs frames: each advances the clock by 1/MaxFrameRate s (60 when unset), completes due storyboards, then runs queued dispatcher work.</summary>
		public static void Frames(int count)
		{
			for (int i = 0; i < count; i++)
			{
				int rate = Application.Current == null ? 0 : Application.Current.Host.Settings.MaxFrameRate;
				_seconds += 1.0 / (rate > 0 ? rate : 60);
				Storyboard.Now = TimeSpan.FromTicks((long)Math.Round(_seconds * TimeSpan.TicksPerSecond));
				Storyboard.Tick(Guard);
				Pump();
			}
		}

		/// <summary>Runs the dispatcher work queued so far.</summary>
		public static void Pump()
		{
			Dispatcher.Instance.Run(Guard);
		}

		/// <summary>Pumps in real time (without advancing the clock) until the condition holds or the time is up.</summary>
		public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while (true)
			{
				Pump();
				if (condition())
				{
					return true;
				}
				if (watch.Elapsed >= timeout)
				{
					return false;
				}
				Thread.Sleep(5);
			}
		}

		/// <summary>Raises MouseMove on the root visual with the mouse at (x, y) on the root.</summary>
		public static void MouseMove(double x, double y)
		{
			UIElement root = Current().RootVisual;
			if (root != null)
			{
				Guard(() => root.RaiseMouse("Move", new MouseEventArgs(new Point(x, y)) { OriginalSource = root }));
			}
		}

		/// <summary>Raises MouseLeftButtonDown on the root visual with the mouse at (x, y) on the root.</summary>
		public static void MouseDown(double x, double y)
		{
			UIElement root = Current().RootVisual;
			if (root != null)
			{
				Guard(() => root.RaiseMouse("Down", new MouseButtonEventArgs(new Point(x, y)) { OriginalSource = root }));
			}
		}

		/// <summary>
		/// Clicks a named element of the root's name scope: false when it is missing, not an
		/// element, hidden (it or an ancestor Collapsed) or disabled. A button raises Click; any
		/// other element gets MouseLeftButtonDown then MouseLeftButtonUp on itself.
		/// </summary>
		public static bool Click(string name)
		{
			FrameworkElement root = Current().RootVisual as FrameworkElement;
			UIElement element = root?.FindName(name) as UIElement;
			if (element == null)
			{
				return false;
			}
			for (UIElement node = element; node != null; node = node.VisualParent)
			{
				if (node.Visibility == Visibility.Collapsed || (node is Control control && !control.IsEnabled))
				{
					return false;
				}
			}
			if (element is ButtonBase button)
			{
				Guard(button.RaiseClick);
				return true;
			}
			Point at = Origin(element);
			if (element is FrameworkElement sized)
			{
				at = new Point(at.X + Zero(sized.ActualWidth) / 2, at.Y + Zero(sized.ActualHeight) / 2);
			}
			Guard(() => element.RaiseMouse("Down", new MouseButtonEventArgs(at) { OriginalSource = element }));
			Guard(() => element.RaiseMouse("Up", new MouseButtonEventArgs(at) { OriginalSource = element }));
			return true;
		}

		/// <summary>
		/// The screen as text: a line per visible named element (and per unnamed TextBlock with
		/// text) in tree order, then a line per page request, then a line per MediaElement.
		/// </summary>
		public static string Describe()
		{
			StringBuilder text = new StringBuilder();
			UIElement root = Current().RootVisual;
			if (root != null)
			{
				Describe(root, 1.0, text);
			}
			foreach (string request in PageRequests)
			{
				text.Append("page ").Append(request).Append('\n');
			}
			if (root != null)
			{
				foreach (UIElement element in Tree(root))
				{
					if (element is MediaElement media)
					{
						text.Append("media ").Append(media.Name.Length > 0 ? media.Name : "-").Append(' ').Append(media.CurrentState)
							.Append(" volume=").Append(Number(media.Volume))
							.Append(" source=").Append(media.Source == null ? "" : media.Source.OriginalString).Append('\n');
					}
				}
			}
			return text.ToString();
		}

		/// <summary>Raises Exit on the application.</summary>
		public static void Stop()
		{
			Application app = Application.Current;
			if (app != null)
			{
				Guard(app.RaiseExit);
			}
		}

		/// <summary>Runs application code; an exception goes to Application.UnhandledException and is rethrown unless handled.</summary>
		internal static void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception caught)
			{
				Exception e = caught is TargetInvocationException && caught.InnerException != null ? caught.InnerException : caught;
				ApplicationUnhandledExceptionEventArgs args = new ApplicationUnhandledExceptionEventArgs(e, false);
				Application.Current?.RaiseUnhandledException(args);
				if (!args.Handled)
				{
					ExceptionDispatchInfo.Capture(e).Throw();
				}
			}
		}

		/// <summary>Where the element's top left is on the root: its Canvas.Left/Top chain up to the root.</summary>
		internal static Point Origin(UIElement element)
		{
			double x = 0;
			double y = 0;
			UIElement root = Application.Current?.RootVisual;
			for (UIElement node = element; node != null && node != root; node = node.VisualParent)
			{
				x += Zero(Canvas.GetLeft(node));
				y += Zero(Canvas.GetTop(node));
			}
			return new Point(x, y);
		}

		private static Application Current()
		{
			if (Application.Current == null)
			{
				throw new InvalidOperationException("No application is running: call Plugin.Start first.");
			}
			return Application.Current;
		}

		private static double Zero(double value)
		{
			return double.IsNaN(value) || double.IsInfinity(value) ? 0 : value;
		}

		private static string Number(double value)
		{
			return Math.Round(value, 2).ToString("0.##", CultureInfo.InvariantCulture);
		}

		private static IEnumerable<UIElement> Tree(UIElement element)
		{
			yield return element;
			foreach (UIElement child in element.VisualChildren)
			{
				foreach (UIElement inner in Tree(child))
				{
					yield return inner;
				}
			}
		}

		private static void Describe(UIElement element, double opacity, StringBuilder text)
		{
			if (element.Visibility == Visibility.Collapsed)
			{
				return;
			}
			opacity *= element.Opacity;
			FrameworkElement named = element as FrameworkElement;
			string content = (element as TextBlock)?.Text ?? ((element as ContentControl)?.Content as string);
			bool show = named != null && !(element is MediaElement) && (named.Name.Length > 0 || (element is TextBlock && !string.IsNullOrEmpty(content)));
			if (show)
			{
				text.Append(named.Name.Length > 0 ? named.Name : "-").Append(' ').Append(element.GetType().Name);
				if (content != null)
				{
					text.Append(" \"").Append(content).Append('"');
				}
				if (element is Image image && image.Source is BitmapImage bitmap && bitmap.UriSource != null)
				{
					text.Append(" source=").Append(bitmap.UriSource.OriginalString);
				}
				text.Append(" opacity=").Append(Number(opacity));
				if (element is Control control && !control.IsEnabled)
				{
					text.Append(" enabled=false");
				}
				text.Append('\n');
			}
			foreach (UIElement child in element.VisualChildren)
			{
				Describe(child, opacity, text);
			}
		}
	}
}

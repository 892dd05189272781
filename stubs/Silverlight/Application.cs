// Stand-in for the Silverlight runtime: Application, Deployment and the plugin host object (SilverlightHost).
using System;

namespace System.Windows
{
	/// <summary>The running Silverlight application; one at a time.</summary>
	public class Application
	{
		private static Application _current;
		private readonly ResourceDictionary _resources = new ResourceDictionary();
		private readonly SilverlightHost _host = new SilverlightHost();

		public Application()
		{
			_current = this;
		}

		public static Application Current => _current;

		internal static void Forget()
		{
			_current = null;
		}

		public ResourceDictionary Resources => this._resources;

		public UIElement RootVisual { get; set; }

		public SilverlightHost Host => this._host;

		public event StartupEventHandler Startup;
		public event EventHandler Exit;
		public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

		/// <summary>Loads the XAML named by the locator ("/Assembly;component/Path.xaml") onto an existing object.</summary>
		public static void LoadComponent(object component, Uri resourceLocator)
		{
			Markup.XamlLoader.LoadComponent(component, resourceLocator);
		}

		internal void RaiseStartup(StartupEventArgs e)
		{
			this.Startup?.Invoke(this, e);
		}

		internal void RaiseExit()
		{
			this.Exit?.Invoke(this, EventArgs.Empty);
		}

		internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e)
		{
			this.UnhandledException?.Invoke(this, e);
		}
	}

	/// <summary>The deployed application package; gives the UI thread's dispatcher.</summary>
	public sealed class Deployment : DependencyObject
	{
		private static readonly Deployment _current = new Deployment();

		public static Deployment Current => _current;
	}

	/// <summary>The plugin hosting the application.</summary>
	public class SilverlightHost
	{
		public SilverlightHost()
		{
			this.Settings = new Settings();
			this.Content = new Content();
		}

		/// <summary>Address of the application package (the site it came from).</summary>
		public Uri Source { get; internal set; }

		public Settings Settings { get; private set; }

		public Content Content { get; private set; }
	}

	/// <summary>The plugin's settings.</summary>
	public class Settings
	{
		public int MaxFrameRate { get; set; }
	}

	/// <summary>The plugin's drawing area.</summary>
	public class Content
	{
		private bool _isFullScreen;

		public double ActualWidth { get; internal set; }
		public double ActualHeight { get; internal set; }

		/// <summary>Setting it to a new value raises FullScreenChanged.</summary>
		public bool IsFullScreen
		{
			get { return this._isFullScreen; }
			set
			{
				if (this._isFullScreen != value)
				{
					this._isFullScreen = value;
					this.FullScreenChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public event EventHandler FullScreenChanged;
	}
}

// Stand-in for the Silverlight runtime: MediaElement, which keeps its source, volume and play state and decodes nothing.
using System;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows.Media
{
	/// <summary>Play state of a MediaElement.</summary>
	public enum MediaElementState
	{
		Closed,
		Opening,
		Buffering,
		Playing,
		Paused,
		Stopped
	}
}

namespace System.Windows.Controls
{
	/// <summary>Plays audio or video; here it only keeps its state and raises MediaOpened after a source is set.</summary>
	public sealed class MediaElement : FrameworkElement
	{
		private Uri _source;
		private int _openCount;
		private bool _playAsked;

		public double Volume { get; set; } = 0.5;
		public bool AutoPlay { get; set; } = true;
		public TimeSpan Position { get; set; }
		public MediaElementState CurrentState { get; private set; } = MediaElementState.Closed;

		public event RoutedEventHandler MediaOpened;
		// Nothing is decoded, so no media ever ends here; the event is kept for the game to subscribe.
#pragma warning disable CS0067
		public event RoutedEventHandler MediaEnded;
#pragma warning restore CS0067

		/// <summary>Setting it opens the media: MediaOpened follows through the dispatcher, once per set.</summary>
		public Uri Source
		{
			get { return this._source; }
			set
			{
				this._source = value;
				this.Position = TimeSpan.Zero;
				int open = ++this._openCount;
				if (value == null)
				{
					this.SetState(MediaElementState.Closed);
					return;
				}
				this.SetState(MediaElementState.Opening);
				Dispatcher.Instance.BeginInvoke(() => this.Opened(open));
			}
		}

		private void Opened(int open)
		{
			if (open != this._openCount)
			{
				return;
			}
			this.SetState(this.AutoPlay || this._playAsked ? MediaElementState.Playing : MediaElementState.Stopped);
			this._playAsked = false;
			this.MediaOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
		}

		public void Play()
		{
			if (this.CurrentState == MediaElementState.Opening)
			{
				this._playAsked = true;
			}
			else if (this._source != null)
			{
				this.SetState(MediaElementState.Playing);
			}
		}

		public void Stop()
		{
			this._playAsked = false;
			this.Position = TimeSpan.Zero;
			if (this.CurrentState != MediaElementState.Closed && this.CurrentState != MediaElementState.Opening)
			{
				this.SetState(MediaElementState.Stopped);
			}
		}

		private void SetState(MediaElementState state)
		{
			this.CurrentState = state;
		}
	}
}

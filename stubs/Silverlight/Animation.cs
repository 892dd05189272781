// Stand-in for the Silverlight runtime: storyboards and double animations (System.Windows.Media.Animation), run on the plugin's clock.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace System.Windows
{
	/// <summary>A path to an animated property: "Opacity", "ScaleX", "(Canvas.Left)".</summary>
	public sealed class PropertyPath
	{
		public PropertyPath(string path)
		{
			this.Path = path;
		}

		public string Path { get; private set; }
	}
}

namespace System.Windows.Media.Animation
{
	/// <summary>Something that runs for a duration and then completes.</summary>
	public abstract class Timeline : DependencyObject
	{
		public Duration Duration { get; set; } = Duration.Automatic;

		public event EventHandler Completed;

		internal void RaiseCompleted()
		{
			this.Completed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>The time this timeline runs on its own; null for Forever.</summary>
		internal virtual TimeSpan? NaturalLength
		{
			get
			{
				if (this.Duration.HasTimeSpan)
				{
					return this.Duration.TimeSpan;
				}
				return this.Duration.IsForever ? (TimeSpan?)null : TimeSpan.FromSeconds(1);
			}
		}
	}

	/// <summary>Moves a double property From, To or By over its duration.</summary>
	public sealed class DoubleAnimation : Timeline
	{
		public double? From { get; set; }
		public double? To { get; set; }
		public double? By { get; set; }
	}

	/// <summary>The timelines of a storyboard.</summary>
	public sealed class TimelineCollection : Collection<Timeline>
	{
	}

	/// <summary>
	/// A group of animations started together. Begin schedules completion on the plugin's clock at
	/// now + Duration (or the longest child's); between frames the animated values move, and at
	/// completion each target holds the animation's end value and Completed is raised.
	/// </summary>
	public sealed class Storyboard : Timeline
	{
		internal static TimeSpan Now;
		private static readonly List<Storyboard> Active = new List<Storyboard>();

		private readonly List<Track> _tracks = new List<Track>();
		private TimeSpan _begin;
		private TimeSpan _due;
		private int _generation;
		private bool _running;

		public TimelineCollection Children { get; } = new TimelineCollection();

		public static string GetTargetName(Timeline element)
		{
			return (string)element.GetAttached("Storyboard.TargetName", null);
		}

		public static void SetTargetName(Timeline element, string name)
		{
			element.SetAttached("Storyboard.TargetName", name);
		}

		public static PropertyPath GetTargetProperty(Timeline element)
		{
			return (PropertyPath)element.GetAttached("Storyboard.TargetProperty", null);
		}

		public static void SetTargetProperty(Timeline element, PropertyPath path)
		{
			element.SetAttached("Storyboard.TargetProperty", path);
		}

		internal override TimeSpan? NaturalLength
		{
			get
			{
				if (this.Duration.HasTimeSpan || this.Duration.IsForever)
				{
					return base.NaturalLength;
				}
				TimeSpan longest = TimeSpan.Zero;
				foreach (Timeline child in this.Children)
				{
					TimeSpan? length = child.NaturalLength;
					if (length == null)
					{
						return null;
					}
					if (length.Value > longest)
					{
						longest = length.Value;
					}
				}
				return longest;
			}
		}

		/// <summary>Starts (or restarts) the storyboard at the clock's current time.</summary>
		public void Begin()
		{
			this._tracks.Clear();
			// Only DoubleAnimation children get a track, so any other timeline never animates
			// anything, though its duration still counts in NaturalLength. Silverlight runs every
			// child of a storyboard.
			foreach (Timeline child in this.Children)
			{
				DoubleAnimation animation = child as DoubleAnimation;
				if (animation == null)
				{
					continue;
				}
				Track track = new Track { Animation = animation, Length = animation.NaturalLength };
				track.Accessor = Accessor.Resolve(this.FindTarget(animation), PathOf(animation));
				double current = track.Accessor.Get();
				track.Start = animation.From ?? current;
				track.End = animation.To ?? (animation.By.HasValue ? track.Start + animation.By.Value : current);
				if (animation.From.HasValue)
				{
					track.Accessor.Set(track.Start);
				}
				this._tracks.Add(track);
			}
			TimeSpan? length = this.NaturalLength;
			this._begin = Now;
			this._due = length.HasValue ? Now + length.Value : TimeSpan.MaxValue;
			this._generation++;
			this._running = true;
			if (!Active.Contains(this))
			{
				Active.Add(this);
			}
		}

		/// <summary>Cancels the storyboard: it will not complete.</summary>
		public void Stop()
		{
			// In Silverlight, Stop puts the animated properties back to the values they had before
			// the storyboard. This stub only drops the storyboard from the active list, so each
			// target keeps whatever value Begin or the last frame wrote.
			this._running = false;
			Active.Remove(this);
		}

		private string PathOf(DoubleAnimation animation)
		{
			PropertyPath path = GetTargetProperty(animation) ?? GetTargetProperty(this);
			if (path == null)
			{
				throw new InvalidOperationException("Storyboard.TargetProperty is not set on an animation.");
			}
			return path.Path;
		}

		private object FindTarget(DoubleAnimation animation)
		{
			string name = GetTargetName(animation) ?? GetTargetName(this);
			if (name == null)
			{
				throw new InvalidOperationException("Storyboard.TargetName is not set on an animation.");
			}
			foreach (DependencyObject owner in new DependencyObject[] { animation.ScopeOwner, this.ScopeOwner, Application.Current?.RootVisual })
			{
				object found = null;
				if (owner is FrameworkElement element)
				{
					found = element.FindName(name);
				}
				else if (owner?.NameScope != null)
				{
					owner.NameScope.TryGetValue(name, out found);
				}
				if (found != null)
				{
					return found;
				}
			}
			throw new InvalidOperationException("Cannot resolve TargetName " + name + ".");
		}

		/// <summary>Forgets every running storyboard and sets the clock to zero.</summary>
		internal static void Reset()
		{
			foreach (Storyboard board in Active.ToList())
			{
				board._running = false;
			}
			Active.Clear();
			Now = TimeSpan.Zero;
		}

		/// <summary>Moves running animations to the current time, then completes the due storyboards in due order.</summary>
		internal static void Tick(Action<Action> guard)
		{
			List<Storyboard> due = Active.Where(b => b._due <= Now).OrderBy(b => b._due).ToList();
			List<int> generations = due.Select(b => b._generation).ToList();
			foreach (Storyboard board in Active.Where(b => b._due > Now).ToList())
			{
				guard(() => board.Move(false));
			}
			for (int i = 0; i < due.Count; i++)
			{
				Storyboard board = due[i];
				if (board._running && board._generation == generations[i])
				{
					guard(() => board.Complete());
				}
			}
		}

		private void Move(bool end)
		{
			foreach (Track track in this._tracks)
			{
				double progress = 1;
				if (!end)
				{
					if (track.Length == null)
					{
						continue;
					}
					double length = track.Length.Value.TotalMilliseconds;
					// Progress is a plain linear fraction of the time since Begin. For example, a
					// 500 ms track read 250 ms after Begin gets progress 0.5. The stub has no
					// easing function, BeginTime, AutoReverse or RepeatBehavior, all of which
					// Silverlight applies on top of this.
					progress = length <= 0 ? 1 : Math.Min(1, (Now - this._begin).TotalMilliseconds / length);
				}
				track.Accessor.Set(track.Start + (track.End - track.Start) * progress);
			}
		}

		private void Complete()
		{
			this._running = false;
			Active.Remove(this);
			this.Move(true);
			foreach (Track track in this._tracks)
			{
				track.Animation.RaiseCompleted();
			}
			this.RaiseCompleted();
		}

		private sealed class Track
		{
			public DoubleAnimation Animation;
			public Accessor Accessor;
			public TimeSpan? Length;
			public double Start;
			public double End;
		}
	}

	/// <summary>Reads and writes the double property named by a path: "Opacity" or an attached "(Canvas.Left)".</summary>
	internal sealed class Accessor
	{
		private object _target;
		private Reflection.PropertyInfo _property;
		private Reflection.MethodInfo _getter;
		private Reflection.MethodInfo _setter;

		public static Accessor Resolve(object target, string path)
		{
			Accessor accessor = new Accessor { _target = target };
			string step = path.Trim().Trim('(', ')');
			int dot = step.LastIndexOf('.');
			string name = step.Substring(dot + 1);
			Type owner = dot < 0 ? null : Markup.XamlLoader.FindPresentationType(step.Substring(0, dot));
			if (owner != null && !owner.IsInstanceOfType(target))
			{
				accessor._getter = owner.GetMethod("Get" + name);
				accessor._setter = owner.GetMethod("Set" + name);
			}
			else
			{
				accessor._property = Markup.XamlLoader.FindProperty(target.GetType(), name);
			}
			if (accessor._property == null && (accessor._getter == null || accessor._setter == null))
			{
				throw new InvalidOperationException("Cannot resolve TargetProperty " + path + " on " + target.GetType().Name + ".");
			}
			return accessor;
		}

		public double Get()
		{
			return Convert.ToDouble(this._property != null ? this._property.GetValue(this._target) : this._getter.Invoke(null, new object[] { this._target }));
		}

		public void Set(double value)
		{
			Type type = this._property != null ? this._property.PropertyType : this._setter.GetParameters()[1].ParameterType;
			object boxed = type == typeof(int) ? (object)(int)Math.Round(value) : value;
			if (this._property != null)
			{
				this._property.SetValue(this._target, boxed);
			}
			else
			{
				this._setter.Invoke(null, new object[] { this._target, boxed });
			}
		}
	}
}

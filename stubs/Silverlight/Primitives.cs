// Stand-in for the Silverlight runtime: the small value types, enums and event arguments of System.Windows.
using System;

namespace System.Windows
{
	/// <summary>Whether an element is shown.</summary>
	public enum Visibility
	{
		Visible,
		Collapsed
	}

	/// <summary>Horizontal placement inside a parent.</summary>
	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right,
		Stretch
	}

	/// <summary>Vertical placement inside a parent.</summary>
	public enum VerticalAlignment
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	/// <summary>Horizontal alignment of text.</summary>
	public enum TextAlignment
	{
		Center,
		Left,
		Right,
		Justify
	}

	/// <summary>Unit of a grid length.</summary>
	public enum GridUnitType
	{
		Auto,
		Pixel,
		Star
	}

	/// <summary>A point in pixels.</summary>
	public struct Point
	{
		public double X { get; set; }
		public double Y { get; set; }

		public Point(double x, double y)
		{
			this.X = x;
			this.Y = y;
		}
	}

	/// <summary>A width and a height.</summary>
	public struct Size
	{
		public double Width { get; set; }
		public double Height { get; set; }

		public Size(double width, double height)
		{
			this.Width = width;
			this.Height = height;
		}
	}

	/// <summary>A rectangle: position and size.</summary>
	public struct Rect
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }

		public Rect(double x, double y, double width, double height)
		{
			this.X = x;
			this.Y = y;
			this.Width = width;
			this.Height = height;
		}
	}

	/// <summary>Four edge widths.</summary>
	public struct Thickness
	{
		public double Left { get; set; }
		public double Top { get; set; }
		public double Right { get; set; }
		public double Bottom { get; set; }

		public Thickness(double uniform)
		{
			this.Left = this.Top = this.Right = this.Bottom = uniform;
		}

		public Thickness(double left, double top, double right, double bottom)
		{
			this.Left = left;
			this.Top = top;
			this.Right = right;
			this.Bottom = bottom;
		}
	}

	/// <summary>Size of a grid row or column: Auto, pixels or a share of the rest.</summary>
	public struct GridLength
	{
		private readonly double _value;
		private readonly GridUnitType _unit;

		public GridLength(double pixels) : this(pixels, GridUnitType.Pixel)
		{
		}

		public GridLength(double value, GridUnitType type)
		{
			this._value = value;
			this._unit = type;
		}

		public static GridLength Auto => new GridLength(1, GridUnitType.Auto);

		public double Value => this._value;

		public GridUnitType GridUnitType => this._unit;

		public bool IsAuto => this._unit == GridUnitType.Auto;

		public bool IsStar => this._unit == GridUnitType.Star;
	}

	/// <summary>Length of a timeline: a time span, Automatic or Forever.</summary>
	public struct Duration
	{
		private readonly TimeSpan _time;
		private readonly int _kind;

		public Duration(TimeSpan timeSpan)
		{
			this._time = timeSpan;
			this._kind = 1;
		}

		private Duration(int kind)
		{
			this._time = TimeSpan.Zero;
			this._kind = kind;
		}

		/// <summary>The default: the length of the children, for a storyboard.</summary>
		public static Duration Automatic => new Duration(0);

		public static Duration Forever => new Duration(2);

		public bool HasTimeSpan => this._kind == 1;

		public TimeSpan TimeSpan
		{
			get
			{
				if (this._kind != 1)
				{
					throw new InvalidOperationException("The duration has no time span.");
				}
				return this._time;
			}
		}

		public static implicit operator Duration(TimeSpan timeSpan)
		{
			return new Duration(timeSpan);
		}

		internal bool IsForever => this._kind == 2;
	}

	/// <summary>Weight of a font.</summary>
	public struct FontWeight
	{
		internal int Weight;

		internal FontWeight(int weight)
		{
			this.Weight = weight;
		}

		public static bool operator ==(FontWeight a, FontWeight b)
		{
			return a.Weight == b.Weight;
		}

		public static bool operator !=(FontWeight a, FontWeight b)
		{
			return a.Weight != b.Weight;
		}

		public override bool Equals(object obj)
		{
			return obj is FontWeight && ((FontWeight)obj).Weight == this.Weight;
		}

		public override int GetHashCode()
		{
			return this.Weight;
		}
	}

	/// <summary>The named font weights.</summary>
	public static class FontWeights
	{
		public static FontWeight Normal => new FontWeight(400);
		public static FontWeight Bold => new FontWeight(700);
	}

	/// <summary>Arguments of a routed event.</summary>
	public class RoutedEventArgs : EventArgs
	{
		public object OriginalSource { get; internal set; }
	}

	/// <summary>Handler of a routed event.</summary>
	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

	/// <summary>Arguments of SizeChanged.</summary>
	public class SizeChangedEventArgs : RoutedEventArgs
	{
		public Size NewSize { get; internal set; }
		public Size PreviousSize { get; internal set; }
	}

	/// <summary>Handler of SizeChanged.</summary>
	public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

	/// <summary>Arguments of Application.Startup: the page's init params.</summary>
	public class StartupEventArgs : EventArgs
	{
		public System.Collections.Generic.IDictionary<string, string> InitParams { get; internal set; }
	}

	/// <summary>Handler of Application.Startup.</summary>
	public delegate void StartupEventHandler(object sender, StartupEventArgs e);

	/// <summary>Arguments of Application.UnhandledException.</summary>
	public class ApplicationUnhandledExceptionEventArgs : EventArgs
	{
		public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
		{
			this.ExceptionObject = ex;
			this.Handled = handled;
		}

		public Exception ExceptionObject { get; set; }
		public bool Handled { get; set; }
	}
}

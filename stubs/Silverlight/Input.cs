// Stand-in for the Silverlight runtime: mouse events and cursors (System.Windows.Input).
using System;

namespace System.Windows.Input
{
	/// <summary>A mouse pointer shape.</summary>
	public sealed class Cursor
	{
		private readonly string _name;

		internal Cursor(string name)
		{
			this._name = name;
		}

		public override string ToString()
		{
			return this._name;
		}
	}

	/// <summary>The mouse pointer shapes.</summary>
	public static class Cursors
	{
		public static Cursor Arrow { get; } = new Cursor("Arrow");
		public static Cursor None { get; } = new Cursor("None");
		public static Cursor Hand { get; } = new Cursor("Hand");
	}

	/// <summary>Arguments of a mouse event: where the mouse is.</summary>
	public class MouseEventArgs : RoutedEventArgs
	{
		private readonly Point _rootPoint;

		internal MouseEventArgs(Point rootPoint)
		{
			this._rootPoint = rootPoint;
		}

		/// <summary>The mouse position relative to the element (the plugin's root when null).</summary>
		public Point GetPosition(UIElement relativeTo)
		{
			Point origin = System.Windows.Plugin.Origin(relativeTo);
			return new Point(this._rootPoint.X - origin.X, this._rootPoint.Y - origin.Y);
		}
	}

	/// <summary>Arguments of a mouse button event.</summary>
	public class MouseButtonEventArgs : MouseEventArgs
	{
		internal MouseButtonEventArgs(Point rootPoint) : base(rootPoint)
		{
		}

		public bool Handled { get; set; }
	}

	/// <summary>Handler of a mouse event.</summary>
	public delegate void MouseEventHandler(object sender, MouseEventArgs e);

	/// <summary>Handler of a mouse button event.</summary>
	public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
}

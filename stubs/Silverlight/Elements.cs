// Stand-in for the Silverlight runtime: the element base classes (DependencyObject, UIElement, FrameworkElement) as property bags.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
	/// <summary>Base of every object of the element tree; keeps attached property values.</summary>
	public abstract class DependencyObject
	{
		private Dictionary<string, object> _attached;

		/// <summary>Names registered by the XAML loaded onto this object (null if none was loaded).</summary>
		internal Dictionary<string, object> NameScope;

		/// <summary>The object whose XAML created this one.</summary>
		internal DependencyObject ScopeOwner;

		public Dispatcher Dispatcher => Dispatcher.Instance;

		internal object GetAttached(string name, object defaultValue)
		{
			object value;
			if (this._attached != null && this._attached.TryGetValue(name, out value))
			{
				return value;
			}
			return defaultValue;
		}

		internal void SetAttached(string name, object value)
		{
			if (this._attached == null)
			{
				this._attached = new Dictionary<string, object>();
			}
			this._attached[name] = value;
		}
	}

	/// <summary>An element that can be shown and receive the mouse.</summary>
	public abstract class UIElement : DependencyObject
	{
		internal UIElement VisualParent;

		public Visibility Visibility { get; set; }
		public double Opacity { get; set; } = 1.0;
		public CacheMode CacheMode { get; set; }
		public Projection Projection { get; set; }
		public Transform RenderTransform { get; set; }
		public Geometry Clip { get; set; }

		public event MouseEventHandler MouseMove;
		public event MouseEventHandler MouseEnter;
		public event MouseEventHandler MouseLeave;
		public event MouseButtonEventHandler MouseLeftButtonDown;
		public event MouseButtonEventHandler MouseLeftButtonUp;

		/// <summary>The elements drawn inside this one, in tree order.</summary>
		internal virtual IEnumerable<UIElement> VisualChildren
		{
			get { yield break; }
		}

		internal void RaiseMouse(string which, MouseEventArgs e)
		{
			switch (which)
			{
				case "Move":
					this.MouseMove?.Invoke(this, e);
					break;
				case "Enter":
					this.MouseEnter?.Invoke(this, e);
					break;
				case "Leave":
					this.MouseLeave?.Invoke(this, e);
					break;
				case "Down":
					this.MouseLeftButtonDown?.Invoke(this, (MouseButtonEventArgs)e);
					break;
				case "Up":
					this.MouseLeftButtonUp?.Invoke(this, (MouseButtonEventArgs)e);
					break;
			}
		}

		/// <summary>Sets the parent of a child taken in, or clears it for a child let go.</summary>
		internal void Adopt(UIElement child, bool take)
		{
			if (child == null)
			{
				return;
			}
			if (take)
			{
				if (child.VisualParent != null && child.VisualParent != this)
				{
					throw new InvalidOperationException("Element is already the child of another element.");
				}
				child.VisualParent = this;
			}
			else if (child.VisualParent == this)
			{
				child.VisualParent = null;
			}
		}
	}

	/// <summary>An element with size, name, layout properties and resources.</summary>
	public class FrameworkElement : UIElement
	{
		private ResourceDictionary _resources;
		internal Size? LayoutSize;

		public string Name { get; set; } = "";
		public double Width { get; set; } = double.NaN;
		public double Height { get; set; } = double.NaN;
		public Thickness Margin { get; set; }
		public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
		public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
		public Cursor Cursor { get; set; }

		public event SizeChangedEventHandler SizeChanged;

		public ResourceDictionary Resources
		{
			get
			{
				if (this._resources == null)
				{
					this._resources = new ResourceDictionary();
				}
				return this._resources;
			}
			set { this._resources = value; }
		}

		public DependencyObject Parent => this.VisualParent;

		/// <summary>Width given by the plugin's layout, else Width, else a guess from the content.</summary>
		public double ActualWidth
		{
			get
			{
				if (this.LayoutSize.HasValue)
				{
					return this.LayoutSize.Value.Width;
				}
				return double.IsNaN(this.Width) ? this.Measure().Width : this.Width;
			}
		}

		public double ActualHeight
		{
			get
			{
				if (this.LayoutSize.HasValue)
				{
					return this.LayoutSize.Value.Height;
				}
				return double.IsNaN(this.Height) ? this.Measure().Height : this.Height;
			}
		}

		internal virtual Size Measure()
		{
			return new Size(0, 0);
		}

		/// <summary>Finds a named object in the name scope this element belongs to.</summary>
		public object FindName(string name)
		{
			DependencyObject node = this;
			while (node != null)
			{
				if (node.NameScope != null)
				{
					object found;
					return node.NameScope.TryGetValue(name, out found) ? found : null;
				}
				node = node.ScopeOwner ?? (node as UIElement)?.VisualParent;
			}
			return null;
		}

		internal void RaiseSizeChanged(Size newSize)
		{
			Size old = new Size(this.ActualWidth, this.ActualHeight);
			this.LayoutSize = newSize;
			this.SizeChanged?.Invoke(this, new SizeChangedEventArgs { NewSize = newSize, PreviousSize = old, OriginalSource = this });
		}
	}

	/// <summary>Keyed resources (x:Key entries, or application resources added in code).</summary>
	public class ResourceDictionary : DependencyObject
	{
		private readonly Dictionary<object, object> _items = new Dictionary<object, object>();

		public void Add(object key, object value)
		{
			this._items.Add(key, value);
		}

		public bool Contains(object key)
		{
			return this._items.ContainsKey(key);
		}

		/// <summary>Null for a missing key, as in Silverlight.</summary>
		public object this[object key]
		{
			get
			{
				object value;
				return this._items.TryGetValue(key, out value) ? value : null;
			}
			set { this._items[key] = value; }
		}
	}
}

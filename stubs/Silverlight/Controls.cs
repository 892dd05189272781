// Stand-in for the Silverlight runtime: the System.Windows.Controls elements as property bags.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
	/// <summary>The children of a panel; adding sets each child's parent.</summary>
	public class UIElementCollection : Collection<UIElement>
	{
		private readonly UIElement _owner;

		internal UIElementCollection(UIElement owner)
		{
			this._owner = owner;
		}

		protected override void InsertItem(int index, UIElement item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}
			this._owner.Adopt(item, true);
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, UIElement item)
		{
			this._owner.Adopt(this[index], false);
			this._owner.Adopt(item, true);
			base.SetItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			this._owner.Adopt(this[index], false);
			base.RemoveItem(index);
		}

		protected override void ClearItems()
		{
			foreach (UIElement child in this)
			{
				this._owner.Adopt(child, false);
			}
			base.ClearItems();
		}
	}

	/// <summary>An element holding children.</summary>
	public abstract class Panel : FrameworkElement
	{
		protected Panel()
		{
			this.Children = new UIElementCollection(this);
		}

		public UIElementCollection Children { get; private set; }
		public Brush Background { get; set; }

		internal override IEnumerable<UIElement> VisualChildren => this.Children;
	}

	/// <summary>A panel placing children at Left/Top.</summary>
	public class Canvas : Panel
	{
		public static double GetLeft(UIElement element)
		{
			return (double)element.GetAttached("Canvas.Left", 0.0);
		}

		public static void SetLeft(UIElement element, double length)
		{
			element.SetAttached("Canvas.Left", length);
		}

		public static double GetTop(UIElement element)
		{
			return (double)element.GetAttached("Canvas.Top", 0.0);
		}

		public static void SetTop(UIElement element, double length)
		{
			element.SetAttached("Canvas.Top", length);
		}

		public static int GetZIndex(UIElement element)
		{
			return (int)element.GetAttached("Canvas.ZIndex", 0);
		}

		public static void SetZIndex(UIElement element, int value)
		{
			element.SetAttached("Canvas.ZIndex", value);
		}
	}

	/// <summary>A panel stacking children.</summary>
	public class StackPanel : Panel
	{
	}

	/// <summary>A row of a Grid.</summary>
	public class RowDefinition : DependencyObject
	{
		public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
	}

	/// <summary>A column of a Grid.</summary>
	public class ColumnDefinition : DependencyObject
	{
		public GridLength Width { get; set; } = new GridLength(1, GridUnitType.Star);
	}

	/// <summary>A panel of rows and columns.</summary>
	public class Grid : Panel
	{
		public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
		public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

		public static int GetRow(FrameworkElement element)
		{
			return (int)element.GetAttached("Grid.Row", 0);
		}

		public static void SetRow(FrameworkElement element, int value)
		{
			element.SetAttached("Grid.Row", value);
		}

		public static int GetColumn(FrameworkElement element)
		{
			return (int)element.GetAttached("Grid.Column", 0);
		}

		public static void SetColumn(FrameworkElement element, int value)
		{
			element.SetAttached("Grid.Column", value);
		}

	}

	/// <summary>A frame around one child.</summary>
	public class Border : FrameworkElement
	{
		private UIElement _child;

		public UIElement Child
		{
			get { return this._child; }
			set
			{
				this.Adopt(this._child, false);
				this.Adopt(value, true);
				this._child = value;
			}
		}

		public Brush Background { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }

		internal override IEnumerable<UIElement> VisualChildren
		{
			get
			{
				if (this._child != null)
				{
					yield return this._child;
				}
			}
		}
	}

	/// <summary>A piece of text.</summary>
	public class TextBlock : FrameworkElement
	{
		public string Text { get; set; } = "";
		public Brush Foreground { get; set; }
		public double FontSize { get; set; } = 11;
		public FontFamily FontFamily { get; set; }
		public FontWeight FontWeight { get; set; } = FontWeights.Normal;
		public TextAlignment TextAlignment { get; set; } = TextAlignment.Left;

		/// <summary>A rough size for the text: no fonts are measured here.</summary>
		internal override Size Measure()
		{
			string text = this.Text ?? "";
			return new Size(text.Length * this.FontSize * 0.55, text.Length == 0 ? 0 : this.FontSize * 1.3);
		}
	}

	/// <summary>A picture.</summary>
	public class Image : FrameworkElement
	{
		public ImageSource Source { get; set; }
		public Stretch Stretch { get; set; } = Stretch.Uniform;
	}

	/// <summary>An element the user interacts with; can be disabled.</summary>
	public class Control : FrameworkElement
	{
		public bool IsEnabled { get; set; } = true;
		public Brush Background { get; set; }
		public Brush Foreground { get; set; }
		public Brush BorderBrush { get; set; }
		public Thickness BorderThickness { get; set; }
		public double FontSize { get; set; } = 11;
		public FontFamily FontFamily { get; set; }
		public FontWeight FontWeight { get; set; } = FontWeights.Normal;
	}

	/// <summary>A control showing one piece of content (an element or a value).</summary>
	public class ContentControl : Control
	{
		private object _content;

		public object Content
		{
			get { return this._content; }
			set
			{
				this.Adopt(this._content as UIElement, false);
				this.Adopt(value as UIElement, true);
				this._content = value;
			}
		}

		internal override IEnumerable<UIElement> VisualChildren
		{
			get
			{
				if (this._content is UIElement element)
				{
					yield return element;
				}
			}
		}
	}

	/// <summary>A control made from its own XAML; its Content is the element tree.</summary>
	public class UserControl : Control
	{
		private UIElement _content;

		public UIElement Content
		{
			get { return this._content; }
			set
			{
				this.Adopt(this._content, false);
				this.Adopt(value, true);
				this._content = value;
			}
		}

		internal override IEnumerable<UIElement> VisualChildren
		{
			get
			{
				if (this._content != null)
				{
					yield return this._content;
				}
			}
		}
	}

	/// <summary>Base of buttons: raises Click.</summary>
	public abstract class ButtonBase : ContentControl
	{
		public event RoutedEventHandler Click;

		/// <summary>Raises Click as a press and release on the button would.</summary>
		internal void RaiseClick()
		{
			// Nothing here checks IsEnabled, so a disabled button still raises Click. In
			// Silverlight, a disabled button gets no click.
			this.Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
		}
	}

	/// <summary>A push button.</summary>
	public class Button : ButtonBase
	{
	}

	/// <summary>Gives elements tool tips.</summary>
	public static class ToolTipService
	{
		public static object GetToolTip(DependencyObject element)
		{
			return element.GetAttached("ToolTipService.ToolTip", null);
		}

		public static void SetToolTip(DependencyObject element, object value)
		{
			element.SetAttached("ToolTipService.ToolTip", value);
		}
	}
}

// Stand-in for the Silverlight runtime: brushes, colours, fonts, transforms, geometry, projections and image sources (System.Windows.Media).
using System;

namespace System.Windows.Media
{
	/// <summary>How an image fills its box.</summary>
	public enum Stretch
	{
		None,
		Fill,
		Uniform,
		UniformToFill
	}

	/// <summary>An ARGB colour.</summary>
	public struct Color
	{
		public byte A { get; set; }
		public byte R { get; set; }
		public byte G { get; set; }
		public byte B { get; set; }

		public static Color FromArgb(byte a, byte r, byte g, byte b)
		{
			return new Color { A = a, R = r, G = g, B = b };
		}
	}

	/// <summary>The named colours.</summary>
	public static class Colors
	{
		public static Color Black => Color.FromArgb(255, 0, 0, 0);
		public static Color White => Color.FromArgb(255, 255, 255, 255);
	}

	/// <summary>Paint for fills, strokes and text.</summary>
	public abstract class Brush : DependencyObject
	{
		public double Opacity { get; set; } = 1.0;
	}

	/// <summary>Paint of one colour.</summary>
	public sealed class SolidColorBrush : Brush
	{
		public SolidColorBrush()
		{
		}

		public SolidColorBrush(Color color)
		{
			this.Color = color;
		}

		public Color Color { get; set; }
	}

	/// <summary>A typeface by name.</summary>
	public class FontFamily
	{
		public FontFamily(string familyName)
		{
			this.Source = familyName;
		}

		public string Source { get; private set; }
	}

	/// <summary>How an element is cached when drawn.</summary>
	public abstract class CacheMode : DependencyObject
	{
	}

	/// <summary>Caches an element as a bitmap.</summary>
	public sealed class BitmapCache : CacheMode
	{
	}

	/// <summary>A 3D projection of an element.</summary>
	public abstract class Projection : DependencyObject
	{
	}

	/// <summary>Projects an element with a 3D matrix.</summary>
	public sealed class Matrix3DProjection : Projection
	{
		public Media3D.Matrix3D ProjectionMatrix { get; set; }
	}

	/// <summary>A 2D transform of an element.</summary>
	public abstract class Transform : DependencyObject
	{
	}

	/// <summary>Scales an element.</summary>
	public sealed class ScaleTransform : Transform
	{
		public double ScaleX { get; set; } = 1.0;
		public double ScaleY { get; set; } = 1.0;
	}

	/// <summary>A shape used for clipping.</summary>
	public abstract class Geometry : DependencyObject
	{
	}

	/// <summary>A rectangular geometry.</summary>
	public sealed class RectangleGeometry : Geometry
	{
		public Rect Rect { get; set; }
	}

	/// <summary>The source of an image's pixels.</summary>
	public abstract class ImageSource : DependencyObject
	{
	}
}

namespace System.Windows.Media.Imaging
{
	/// <summary>An image from an address; here only the address is kept.</summary>
	public sealed class BitmapImage : ImageSource
	{
		public BitmapImage()
		{
		}

		public BitmapImage(Uri uriSource)
		{
			this.UriSource = uriSource;
		}

		public Uri UriSource { get; set; }
	}
}

// Stand-in for the Silverlight runtime: the shapes of System.Windows.Shapes as property bags.
using System;
using System.Windows.Media;

namespace System.Windows.Shapes
{
	/// <summary>A filled and stroked shape.</summary>
	public abstract class Shape : FrameworkElement
	{
		public Brush Fill { get; set; }
		public Brush Stroke { get; set; }
		public double StrokeThickness { get; set; } = 1.0;
	}

	/// <summary>A straight line from (X1, Y1) to (X2, Y2).</summary>
	public sealed class Line : Shape
	{
		public double X1 { get; set; }
		public double Y1 { get; set; }
		public double X2 { get; set; }
		public double Y2 { get; set; }
	}

	/// <summary>A rectangle.</summary>
	public sealed class Rectangle : Shape
	{
	}
}

/*
 * Draws a white one-pixel screen line between the anchor points of a chosen face on each of two
 * boxes. Update reads TransformedPoints, so it must run after both boxes' Update in the same
 * frame.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tornado;
using System.Windows.Shapes;

namespace CubeTest.Components
{
	public class ConnectingLine
	{
		public Line Child = null;
		public Box Body1 = null;
		public Box Body2 = null;
		public int FaceIndex1 = 0;
		public int FaceIndex2 = 0;

		public ConnectingLine(Box body1, Box body2, int faceIndex1, int faceIndex2)
		{
			this.Child = new Line();
			this.Child.CacheMode = new BitmapCache();
			this.Body1 = body1;
			this.Body2 = body2;
			this.FaceIndex1 = faceIndex1;
			this.FaceIndex2 = faceIndex2;
			this.Child.Stroke = new SolidColorBrush(Colors.White);
			this.Child.StrokeThickness = 1;
		}

		/// <summary>
		/// Only drops references; the Line is not removed from any panel here.
		/// </summary>
		public void Dispose()
		{
			this.Child = null;
			this.Body1 = null;
			this.Body2 = null;
		}

		public void Update()
		{
			this.Child.X1 = this.Body1.Children[FaceIndex1].TransformedPoints[0].X;
			this.Child.Y1 = this.Body1.Children[FaceIndex1].TransformedPoints[0].Y;
			this.Child.X2 = this.Body2.Children[FaceIndex2].TransformedPoints[0].X;
			this.Child.Y2 = this.Body2.Children[FaceIndex2].TransformedPoints[0].Y;
			// Takes the second face's z-index, lowered by 5 when that face is culled, so the line
			// sinks behind it.
			int z = Canvas.GetZIndex(this.Body2.Children[FaceIndex2]);
			if (this.Body2.Children[FaceIndex2].Visibility == Visibility.Collapsed)
			{
				z -= 5;
			}
			Canvas.SetZIndex(this.Child, z);
		}
	}
}

/*
 * Pairs a texture name and size with an element to show; the element starts null and is set later
 * through its property.
 */
using System.Windows;

namespace CubeTest.Components
{
	public class FaceTexture
	{
		public double Width { get; set; }
		public double Height { get; set; }
		public string TextureName { get; set; }

		public FrameworkElement Texture { get; set; }

		public FaceTexture(string name, double width, double height)
		{
			this.Width = width;
			this.Height = height;
			this.TextureName = name;
			this.Texture = null;
		}
	}
}

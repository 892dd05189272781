/*
 * Shows one image as a clickable control with a hand cursor; Set loads the picture, and a
 * left-button release raises Click only while the control is enabled and a handler is attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CubeTest.Components.Models
{
	/// <summary>
	/// A menu bar button drawn as one image; raises Click when released while enabled.
	/// </summary>
	public class ImageButton : UserControl
	{
		public event EventHandler Click;

		private Image _image = new Image();

		public ImageButton()
		{
			this.Content = this._image;
			this.Cursor = Cursors.Hand;
			this.MouseLeftButtonUp += new MouseButtonEventHandler(this.ImageButton_MouseLeftButtonUp);
		}

		public void Set(string imagePath)
		{
			this._image.Source = new BitmapImage(new Uri(imagePath, UriKind.Relative));
		}

		private void ImageButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A release on a disabled button is dropped, so Click never fires for it.
			if (this.IsEnabled && this.Click != null)
			{
				this.Click(this, EventArgs.Empty);
			}
		}
	}
}

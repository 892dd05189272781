/*
 * Pairs a collision sphere's rigid body with one image face drawn at its position. Update builds a
 * translation-only transform, so body rotation never turns the image. It then billboards the face
 * by FakeRotationAngle, sets its projection, screen anchor and z-index, and calls UpdateOpacity. A
 * non-zero Fadeout fades the face out and raises FadeoutComplete when it runs out; otherwise
 * opacity climbs back to 1.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tornado;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace CubeTest.Components
{
	public class Sphere: CollisionSphere
	{
		public event EventHandler FadeoutComplete;
		public Face Child;
		public Matrix3D Transformation;
		/// <summary>
		/// In degrees; converted to radians before billboarding.
		/// </summary>
		public double FakeRotationAngle = 0;
		/// <summary>
		/// The previous frame's screen anchor, saved just before Update overwrites it.
		/// </summary>
		public Vector3 LastFrameTransformedPosition;
		public Vector3 StartPosition;
		public double Fadeout = 0;
		public int Value = 0;

		public Sphere()
		{
			this.Transformation = Matrix3D.Identity;
			this.LastFrameTransformedPosition = new Vector3();
		}

		public virtual void Dispose()
		{
			this.StartPosition = null;
			this.LastFrameTransformedPosition = null;
			this.Child.Dispose();
			this.Child = null;
		}

		public virtual void Update()
		{
			this.Transformation = new Matrix3D
			{
				M11 = 1, M12 = 0, M13 = 0, M14 = 0,
				M21 = 0, M22 = 1, M23 = 0, M24 = 0,
				M31 = 0, M32 = 0, M33 = 1, M34 = 0,
				OffsetX = this.Body.TransformMatrix.M3, OffsetY = this.Body.TransformMatrix.M7, OffsetZ = this.Body.TransformMatrix.M11, M44 = 1
			};

			this.Child.UpdateForBillboard(MatrixUtility.DegToRad(this.FakeRotationAngle));

			Matrix3D newTransformation = this.Child.Transformation * this.Transformation;

			Matrix3D projection = Matrix3DFactory.CreateViewportProjection(newTransformation, Stage.Camera.View, Stage.Camera.Projection, Stage.Camera.Viewport);
			(this.Child.Projection as Matrix3DProjection).ProjectionMatrix = projection;
			this.LastFrameTransformedPosition = this.Child.TransformedPoints[0];
			this.Child.TransformedPoints[0] = MatrixUtility.TransformTo2D(this.Child.TransformedVertices[0] * this.Transformation, Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);

			Matrix3D s = newTransformation * Stage.Camera.View * Stage.Camera.Projection;
			// Uses the same z-order rule as Box: a deeper point gets a lower index, and a higher Y
			// raises it.
			int z = (int)(-((s.OffsetZ * 10) - (this.Transformation.OffsetY * Common.ZIndexYMultipler)));
			Canvas.SetZIndex(this.Child, z);

			this.UpdateOpacity();
		}

		public virtual void UpdateOpacity()
		{
			if (this.Fadeout != 0)
			{
				// Takes 0.075 per call. From 1, the fade reaches 0 on the 14th call, where the
				// event is raised once.
				this.Fadeout -= 0.075;
				if (this.Fadeout <= 0)
				{
					this.Fadeout = 0;
					this.FadeoutComplete(this, EventArgs.Empty);
				}
				this.Child.Opacity = this.Fadeout;
			}
			else
			{
				// Fades back in by 0.1 per call, capped at 1.
				if (this.Child.Opacity < 1)
				{
					this.Child.Opacity += 0.1;
					if (this.Child.Opacity > 1)
					{
						this.Child.Opacity = 1;
					}
				}
			}
		}
	}
}

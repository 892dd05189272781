/*
 * Extends the sphere with a spinning core and an outer ring face that grows, fades and restarts.
 * Collected starts a countdown that UpdateOpacity advances on each Update, and HasBeenCollected
 * fires when it runs out. Outer must be set before Update or Dispose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Tornado;

namespace CubeTest.Components
{
	public class Powerup: Sphere
	{
		public event EventHandler HasBeenCollected;
		public PowerupType PowerupType = PowerupType.None;
		public double CollectedTimer = 0;
		public Face Outer = null;
		public int Count = 1;

		/// <summary>
		/// Cycles from 0.1 up to 0.3, then wraps back to 0.1.
		/// </summary>
		private double _outerScale = 0.1;

		public Powerup()
		{
			
		}

		public void Collected()
		{
			this.CollectedTimer = 1;
		}

		/// <summary>
		/// Hides rather than overrides Sphere.Dispose, so the ring is disposed only when the call
		/// is made through a Powerup-typed reference.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();
			this.Outer.Dispose();
			this.Outer = null;
		}

		public override void Update()
		{
			base.Update();
			this.Child.RotateY += 5;
			this.Outer.RotateY += 5;
			// Grows by 0.005 per call, so one cycle is about 40 calls. Opacity is 0.5 − 2 × scale:
			// 0.3 at scale 0.1, reaching 0 at 0.25 and staying there until the wrap.
			this._outerScale += 0.005f;
			if(this._outerScale >= 0.3)
			{
				this._outerScale = 0.1;
			}
			double opacity = 0.5 - (this._outerScale * 2);
			if(opacity < 0)
			{
				opacity = 0;
			}
			if(opacity > 1)
			{
				opacity = 1;
			}
			this.Outer.Opacity = opacity;
			this.Outer.SetScale(this._outerScale);
			this.UpdateOuter();
		}

		/// <summary>
		/// Places the ring at the body's position with no rotation, mirroring Sphere.Update for the
		/// core.
		/// </summary>
		private void UpdateOuter()
		{
			this.Transformation = new Matrix3D
			{
				M11 = 1, M12 = 0, M13 = 0, M14 = 0,
				M21 = 0, M22 = 1, M23 = 0, M24 = 0,
				M31 = 0, M32 = 0, M33 = 1, M34 = 0,
				OffsetX = this.Body.TransformMatrix.M3, OffsetY = this.Body.TransformMatrix.M7, OffsetZ = this.Body.TransformMatrix.M11, M44 = 1
			};

			Matrix3D newTransformation = this.Outer.Transformation * this.Transformation;

			Matrix3D projection = Matrix3DFactory.CreateViewportProjection(newTransformation, Stage.Camera.View, Stage.Camera.Projection, Stage.Camera.Viewport);
			(this.Outer.Projection as Matrix3DProjection).ProjectionMatrix = projection;
			this.Outer.TransformedPoints[0] = MatrixUtility.TransformTo2D(this.Outer.TransformedVertices[0] * this.Transformation, Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);

			Matrix3D s = newTransformation * Stage.Camera.View * Stage.Camera.Projection;
			int z = (int)(-((s.OffsetZ * 10) - (this.Transformation.OffsetY * Common.ZIndexYMultipler)));
			Canvas.SetZIndex(this.Outer, z);
		}

		/// <summary>
		/// Takes 0.1 per call, so the core fades from 1 to 0 in about ten calls. The event is
		/// raised once, because the timer then stays at 0.
		/// </summary>
		public override void UpdateOpacity()
		{
			if (this.CollectedTimer > 0)
			{
				this.CollectedTimer -= 0.1;
				if (this.CollectedTimer <= 0)
				{
					this.CollectedTimer = 0;
					this.HasBeenCollected(this, EventArgs.Empty);
				}
				this.Child.Opacity = this.CollectedTimer;
			}
			else
			{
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

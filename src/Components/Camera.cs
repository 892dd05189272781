using System;
using System.Windows;
using System.Windows.Media.Media3D;
using Tornado;

namespace CubeTest.Components
{
	/// <summary>
	/// The stage camera: view, projection and viewport matrices for Stage.Dimensions, an eased
	/// move to a target, and the bullet-time swing round the stack.
	/// </summary>
	public class Camera
	{
		public event EventHandler TargetReached;

		public Matrix3D View = Matrix3D.Identity;
		public Matrix3D Projection = Matrix3D.Identity;
		public Matrix3D Viewport = Matrix3D.Identity;

		/// <summary>
		/// The camera's own rotation (camera to world), which billboards take to face it.
		/// </summary>
		public Matrix3D RotationMatrix = Matrix3D.Identity;

		public Vector3 Translation = new Vector3(0, 24.3, -100);
		public Vector3 LookAt;
		public bool UseTarget = false;

		/// <summary>
		/// Height the camera looks at; level with the camera, so its view axis is world Z.
		/// </summary>
		public double AutoRotateYLookatOffset = 24.3;

		private const double FieldOfView = 60;
		private Vector3 _targetPosition;
		private Vector3 _targetLookAt;

		private bool _swinging = false;
		private double _swingAngle = 0;
		private double _swingStep = 0;
		private double _swingEndAngle = 0;
		private double _swingDistance = 0;
		private double _swingRise = 0;

		public Camera()
		{
			this.LookAt = new Vector3(0, this.AutoRotateYLookatOffset, 0);
			this.SetInitialMatrices();
		}

		/// <summary>
		/// Rebuilds projection and viewport for the current Stage.Dimensions: a perspective whose
		/// far plane is at infinity, so screen depth 1 un-projects to a direction of Z 1.
		/// </summary>
		public void SetInitialMatrices()
		{
			double width = Stage.Dimensions.Width;
			double height = Stage.Dimensions.Height;
			double ys = 1 / Math.Tan(MatrixUtility.DegToRad(FieldOfView) * 0.5);
			double near = 1;

			this.Projection = Matrix3D.Identity;
			this.Projection.M11 = ys * height / width;
			this.Projection.M22 = ys;
			this.Projection.M34 = 1;
			this.Projection.OffsetZ = -near;
			this.Projection.M44 = 0;

			this.Viewport = Matrix3D.Identity;
			this.Viewport.M11 = width * 0.5;
			this.Viewport.M22 = -height * 0.5;
			this.Viewport.OffsetX = width * 0.5;
			this.Viewport.OffsetY = height * 0.5;

			this.UpdateView();
		}

		/// <summary>
		/// Eases the camera to the position and look-at point; on arrival UseTarget clears and
		/// TargetReached is raised.
		/// </summary>
		public void SetTarget(Vector3 position, Vector3 lookAt)
		{
			this._targetPosition = new Vector3(position);
			this._targetLookAt = new Vector3(lookAt);
			this._swinging = false;
			this.UseTarget = true;
		}

		/// <summary>
		/// Swings round the stack's centre at the given distance by speed degrees a frame until
		/// the angle (degrees, 0 in front) is reached, moving by rise in height each frame.
		/// </summary>
		public void BeginBulletTime(double speed, double distance, double angle, double rise = 0)
		{
			this.UseTarget = false;
			this._swinging = true;
			this._swingAngle = 0;
			this._swingStep = (angle < 0) ? -speed : speed;
			this._swingEndAngle = angle;
			this._swingDistance = distance;
			this._swingRise = rise;
		}

		public void Update()
		{
			if (this.UseTarget)
			{
				this.Ease(this.Translation, this._targetPosition);
				this.Ease(this.LookAt, this._targetLookAt);
				if (Common.GetDistanceBetweenPoints(this.Translation, this._targetPosition) < 0.05 && Common.GetDistanceBetweenPoints(this.LookAt, this._targetLookAt) < 0.05)
				{
					this.Translation = new Vector3(this._targetPosition);
					this.LookAt = new Vector3(this._targetLookAt);
					this.UseTarget = false;
					if (this.TargetReached != null)
					{
						this.TargetReached(this, EventArgs.Empty);
					}
				}
			}
			else if (this._swinging)
			{
				this._swingAngle += this._swingStep;
				if (Math.Abs(this._swingAngle) >= Math.Abs(this._swingEndAngle))
				{
					this._swingAngle = this._swingEndAngle;
					this._swinging = false;
				}
				double a = MatrixUtility.DegToRad(this._swingAngle);
				this.Translation = new Vector3(-Math.Sin(a) * this._swingDistance, this.Translation.Y + this._swingRise, -Math.Cos(a) * this._swingDistance);
			}
			this.UpdateView();
		}

		private void Ease(Vector3 from, Vector3 to)
		{
			from.X += (to.X - from.X) * 0.1;
			from.Y += (to.Y - from.Y) * 0.1;
			from.Z += (to.Z - from.Z) * 0.1;
		}

		/// <summary>
		/// Left-handed look-at: X right, Y up, Z from the camera to the look-at point.
		/// </summary>
		private void UpdateView()
		{
			Vector3 z = this.LookAt.SubtractNew(this.Translation);
			z.Normalize();
			Vector3 x = new Vector3(z.Z, 0, -z.X);
			x.Normalize();
			Vector3 y = new Vector3(z.Y * x.Z - z.Z * x.Y, z.Z * x.X - z.X * x.Z, z.X * x.Y - z.Y * x.X);

			this.RotationMatrix = new Matrix3D
			{
				M11 = x.X, M12 = x.Y, M13 = x.Z, M14 = 0,
				M21 = y.X, M22 = y.Y, M23 = y.Z, M24 = 0,
				M31 = z.X, M32 = z.Y, M33 = z.Z, M34 = 0,
				OffsetX = 0, OffsetY = 0, OffsetZ = 0, M44 = 1
			};
			this.View = new Matrix3D
			{
				M11 = x.X, M12 = y.X, M13 = z.X, M14 = 0,
				M21 = x.Y, M22 = y.Y, M23 = z.Y, M24 = 0,
				M31 = x.Z, M32 = y.Z, M33 = z.Z, M34 = 0,
				OffsetX = -Vector3.DotProduct(x, this.Translation), OffsetY = -Vector3.DotProduct(y, this.Translation), OffsetZ = -Vector3.DotProduct(z, this.Translation), M44 = 1
			};
		}
	}
}

/*
 * Drives a box-shaped collision body and keeps its six textured faces on screen. Integrate
 * advances the rigid body each step, either through plain physics or through a scripted
 * back-and-forth slide along X or Y. Update then copies the body's transform into a WPF matrix,
 * projects each face, and sets each face's shading, z-order and back-face visibility. SetMovement
 * methods read Body.Position, so they must be called after Body is assigned. Face
 * TransformedPoints are current only after Update, and Dispose nulls Children, so Update must not
 * run after it.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using Tornado;
using System.Windows.Automation;

namespace CubeTest.Components
{
	public class Box: CollisionBox
	{
		/// <summary>
		/// Faces drawn for this box. ConnectingLine looks faces up by index, so their order
		/// matters.
		/// </summary>
		public List<Face> Children;
		public Visibility Visibility = Visibility.Visible;
		/// <summary>
		/// Stays identity until the first Update copies the body's transform into it.
		/// </summary>
		public Matrix3D Transformation;
		public Vector3 StartPosition;
		public double DistanceTravelled = 0;
		public int Value = 0;
		/// <summary>
		/// Forces Update to build the transform once even while the body sleeps. Only a visible
		/// Update sets it to true.
		/// </summary>
		public Boolean Initialized = false;
		public Boolean Used = false;
		public Boolean IgnoreCamera = false;
		public MovementType Movement = MovementType.None;
		public int Revolutions = 0;

		/// <summary>
		/// The slide modes share these slots: 1 and 2 are the lower and upper bounds, 3 is the
		/// signed speed along the axis, 4 is the pinned coordinate, 5 is the speed change per unit
		/// time, and 6 is the pinned Z in up-down mode.
		/// </summary>
		private double _movementValue1 = 0;
		private double _movementValue2 = 0;
		private double _movementValue3 = 0;
		private double _movementValue4 = 0;
		private double _movementValue5 = 0;
		private double _movementValue6 = 0;

		public Box() : base()
		{
			Children = new List<Face>();
			Transformation = Matrix3D.Identity;
			Initialized = false;
		}

		/// <summary>
		/// Disposes the faces from last to first, then empties the list and drops it.
		/// </summary>
		public void Dispose()
		{
			StartPosition = null;
			int i;
			for(i = Children.Count - 1;i >= 0;i--)
			{
				Children[i].Dispose();
			}
			Children.Clear();
			Children = null;
		}

		/// <summary>
		/// Y is captured from the current position and held fixed while X slides. The sign of
		/// initDir sets the starting direction.
		/// </summary>
		public void SetMovementLeftRight(double minX, double maxX, double initDir, double speedInc)
		{
			this.Movement = MovementType.LeftRight;
			this._movementValue1 = minX;
			this._movementValue2 = maxX;
			this._movementValue3 = initDir;
			this._movementValue4 = this.Body.Position.Y;
			this._movementValue5 = speedInc;
		}

		/// <summary>
		/// Captures the current X and Z, which stay pinned while Y slides between minY and maxY.
		/// </summary>
		public void SetMovementUpDown(double minY, double maxY, double initDir, double speedInc)
		{
			this.Movement = MovementType.UpDown;
			this._movementValue1 = minY;
			this._movementValue2 = maxY;
			this._movementValue3 = initDir;
			this._movementValue4 = this.Body.Position.X;
			this._movementValue5 = speedInc;
			this._movementValue6 = this.Body.Position.Z;
		}

		/// <summary>
		/// Keeps the current Y in slot 4, alongside the radius, start angle, angle step and speed
		/// change.
		/// </summary>
		public void SetMovementCircular(double radius, double startAngle, double angleStep, double speedInc)
		{
			this.Movement = MovementType.Circular;
			this._movementValue1 = radius;
			this._movementValue2 = startAngle;
			this._movementValue3 = angleStep;
			this._movementValue4 = this.Body.Position.Y;
			this._movementValue5 = speedInc;
		}

		/// <summary>
		/// Any mode without its own branch hands the whole step to the rigid body.
		/// </summary>
		public void Integrate(double duration)
		{
			switch (this.Movement)
			{
				case MovementType.LeftRight:
					// Moves X by the scripted speed and forces Y back to its captured value.
					this.Body.Position.X += this._movementValue3 * duration;
					this.Body.Position.Y = this._movementValue4;
					// Reverses only when moving toward the bound already crossed, so an overshoot
					// cannot flip the box back and forth. Example: speed −2, minX 0, X −0.1 gives
					// speed 2, and slot 5 is negated with it.
					if (this._movementValue3 < 0 && this.Body.Position.X < this._movementValue1)
					{
						this._movementValue3 = -this._movementValue3;
						this._movementValue5 = -this._movementValue5;
					}
					else if (this._movementValue3 > 0 && this.Body.Position.X > this._movementValue2)
					{
						this._movementValue3 = -this._movementValue3;
						this._movementValue5 = -this._movementValue5;
					}
					// Negating slot 5 at each bounce keeps the acceleration's sense relative to
					// the direction of travel. The result is then clamped to ±5.
					this._movementValue3 += this._movementValue5 * duration;
					if (this._movementValue3 < -5)
					{
						this._movementValue3 = -5;
					}
					if (this._movementValue3 > 5)
					{
						this._movementValue3 = 5;
					}
					// The rigid body's own integration still runs after the scripted move.
					this.Body.Integrate(duration);
					break;
				case MovementType.UpDown:
					this.Body.Position.Y += this._movementValue3 * duration;
					this.Body.Position.X = this._movementValue4;
					this.Body.Position.Z = this._movementValue6;
					if (this._movementValue3 < 0 && this.Body.Position.Y < this._movementValue1)
					{
						this._movementValue3 = -this._movementValue3;
						this._movementValue5 = -this._movementValue5;
					}
					else if (this._movementValue3 > 0 && this.Body.Position.Y > this._movementValue2)
					{
						this._movementValue3 = -this._movementValue3;
						this._movementValue5 = -this._movementValue5;
					}
					// This branch does not clamp the speed. It refreshes the body's derived data
					// from the moved position instead of running its physics step.
					this._movementValue3 += this._movementValue5 * duration;
					this.Body.CalculateDerivedData();
					break;
				default:
					this.Body.Integrate(duration);
					break;
			}
		}

		public void Update()
		{
			// A sleeping body that has already been drawn reuses its previous transform.
			if(this.Body.IsAwake || !this.Initialized)
			{
				// The body matrix is a 3×4 row-major array with translation in M3, M7 and M11. It
				// is transposed here into WPF's row-vector form, where translation sits in the
				// Offset row.
				this.Transformation = new Matrix3D
				{
					M11 = this.Body.TransformMatrix.M0, M12 = this.Body.TransformMatrix.M4, M13 = this.Body.TransformMatrix.M8, M14 = 0,
					M21 = this.Body.TransformMatrix.M1, M22 = this.Body.TransformMatrix.M5, M23 = this.Body.TransformMatrix.M9, M24 = 0,
					M31 = this.Body.TransformMatrix.M2, M32 = this.Body.TransformMatrix.M6, M33 = this.Body.TransformMatrix.M10, M34 = 0,
					OffsetX = this.Body.TransformMatrix.M3, OffsetY = this.Body.TransformMatrix.M7, OffsetZ = this.Body.TransformMatrix.M11, M44 = 1
				};
			}
			// A collapsed box only refreshes each face's screen anchor, so connecting lines still
			// track it. Face projection, shading and z-order are skipped.
			if(this.Visibility == Visibility.Collapsed)
			{
				foreach (Face face in this.Children)
				{
					face.TransformedPoints[0] = MatrixUtility.TransformTo2D(face.TransformedVertices[0] * this.Transformation, Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);
				}
			}
			else
			{
				// Faces further than Z 70 shade darker in proportion. For example, OffsetZ 80
				// gives 1 + 10 × 0.1 = 2.
				double depthFactor = 1;
				if(this.Transformation.OffsetZ > 70)
				{
					depthFactor = 1 + ((this.Transformation.OffsetZ - 70) * 0.1);
				}
				foreach (Face face in this.Children)
				{
					// Each face's own placement is applied first, then the box transform.
					Matrix3D t = face.Transformation * this.Transformation;
					Matrix3D m = Matrix3DFactory.CreateViewportProjection(t, Stage.Camera.View, Stage.Camera.Projection, Stage.Camera.Viewport);
					(face.Projection as Matrix3DProjection).ProjectionMatrix = m;
					face.TransformedPoints[0] = MatrixUtility.TransformTo2D(face.TransformedVertices[0] * this.Transformation, Stage.Camera.View * Stage.Camera.Projection, Stage.Dimensions);
					
					// dir points from the camera to the face centre. A positive dot product with
					// the rotated normal means the face points away from the camera, so it is
					// hidden.
					Vector3 dir = new Vector3(t.OffsetX, t.OffsetY, t.OffsetZ);
					dir.Subtract(Stage.Camera.Translation);
					dir.Normalize();
					// Only the body's orientation is applied, because a normal is a direction and
					// must not be translated.
					face.TransformedNormal = MatrixUtility.TransformNormal(face.Normal, this.Body.Orientation);
					double dot = Vector3.DotProduct(dir, face.TransformedNormal);
					// Upward normals give light shading and downward ones dark; a top face with
					// normal (0,1,0) gives (−0.75 × 0.5 + 0.5) × depthFactor = 0.125 × depthFactor.
					double opacity = (((face.TransformedNormal.Y * -0.75) + (face.TransformedNormal.Z * 0.25)) * 0.5 + 0.5) * depthFactor;
					// Capped so the shading never fully covers the face.
					if(opacity > 0.9)
					{
						opacity = 0.9;
					}

					face.ShadowOpacity = Math.Round(opacity, 2);

					// A deeper projected point gets a lower z-index, and a higher box Y raises it.
					// The int cast truncates toward zero.
					int z = (int)(-((face.TransformedPoints[0].Z * 10) - (this.Transformation.OffsetY * Common.ZIndexYMultipler)));
					Canvas.SetZIndex(face, z);

					if(dot > 0)
					{
						face.SetVisibility(Visibility.Collapsed);
					}
					else
					{
						face.SetVisibility(Visibility.Visible);
					}
				}
				// Set only in the visible branch, so a collapsed box rebuilds its transform on
				// every call until it is shown.
				this.Initialized = true;
			}
		}
	}
}

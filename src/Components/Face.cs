/*
 * Wraps a UI element in a canvas that is placed in 3D by its own projection matrix, with an
 * optional black overlay that darkens it. Position, rotation and scale are kept as separate
 * matrices. Each setter rebuilds its own matrix and then the combined transform, so the parts stay
 * in step. Update turns that combined transform and the stage camera's view, projection and
 * viewport into the matrix the element is drawn with, and must be called after changes for them to
 * show.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using Tornado;

namespace CubeTest.Components
{
	/// <summary>
	/// Each face owns its content element and, when lighting is on, a shading rectangle; both are
	/// children of the canvas itself.
	/// </summary>
	public class Face : Canvas
	{
		private FrameworkElement _content = null;

		private Rectangle _shading = null;

		// Transformation matrices
		private double _rotateX = 0;		/* Angles in degrees to rotate the plane by */
		private double _rotateY = 0;
		private double _rotateZ = 0;
		private double _scaleX = 1;		/* Scale values for each axis */
		private double _scaleY = 1;
		private double _scaleZ = 1;
		
		/// <summary>
		/// Matrix3D is a struct, so the OffsetX/Y/Z setters below change this field in place, while
		/// the Translation property hands out a copy that cannot alter the face.
		/// </summary>
		private Matrix3D _translation = new Matrix3D();		/* The matrices used to transform the plane to its correct */
		private Matrix3D _rotation = new Matrix3D();		/* position on screen */
		private Matrix3D _transform = new Matrix3D();
		private Matrix3D _scale = new Matrix3D();
		private Visibility _visibility = Visibility.Visible;
		
		private double _shadowOpacity = 0;

		public FrameworkElement Content
		{
			get { return _content; }
		}

		public double ShadowOpacity
		{
			get { return _shadowOpacity; }

			set
			{
				if(_shadowOpacity != value)
				{
					_shadowOpacity = value;

					if(_shading != null)
					{
						_shading.Opacity = _shadowOpacity;
					}
				}
			}
		}

		public double X
		{
			get { return _translation.OffsetX; }
			set
			{
				_translation.OffsetX = value;
				UpdateTransformationMatrix();
			}
		}

		public double Y
		{
			get { return _translation.OffsetY; }
			set
			{
				_translation.OffsetY = value;
				UpdateTransformationMatrix();
			}
		}

		public double Z
		{
			get { return _translation.OffsetZ; }
			set
			{
				_translation.OffsetZ = value;
				UpdateTransformationMatrix();
			}
		}

		public double RotateX
		{
			get { return _rotateX; }
			set
			{
				_rotateX = value;
				UpdateRotationMatrix();
			}
		}

		public double RotateY
		{
			get { return _rotateY; }
			set
			{
				// Only the Y angle passes through Common.NormalizeAngle here; SetRotation stores
				// all three angles as given.
				_rotateY = Common.NormalizeAngle(value);
				UpdateRotationMatrix();
			}
		}

		public double RotateZ
		{
			get { return _rotateZ; }
			set
			{
				_rotateZ = value;
				UpdateRotationMatrix();
			}
		}

		public double ScaleX
		{
			get { return _scaleX; }
			set
			{
				_scaleX = value;
				UpdateScaleMatrix();
			}
		}

		public double ScaleY
		{
			get { return _scaleY; }
			set
			{
				_scaleY = value;
				UpdateScaleMatrix();
			}
		}

		public double ScaleZ
		{
			get { return _scaleZ; }
			set
			{
				_scaleZ = value;
				UpdateScaleMatrix();
			}
		}

		public Matrix3D Transformation
		{
			get { return _transform; }
		}

		public Matrix3D Translation
		{
			get { return _translation; }
		}

		public Matrix3D RotationMatrix
		{
			get { return _rotation; }
		}

		public Vector3 Normal;
		public Vector3 TransformedNormal;

		public Matrix3D[] TransformedVertices;
		public Vector3[] TransformedPoints;

		public bool IsBillboard;

		public bool IsSelected;

		public bool IsHighlighted;

		// constructor for Face object
		public Face(FrameworkElement face, bool enableLighting)
		{
			// Created first because Update casts Projection back to Matrix3DProjection on every
			// call.
			Projection = new Matrix3DProjection();

			this.SetContent(face);

			// The canvas takes the content's size, which UpdateTransformationMatrix later halves
			// to centre the plane on its pivot.
			Width = face.Width;
			Height = face.Height;

			// Shading needs both the per-face flag and the global switch; it starts fully
			// transparent and, being added after the content, draws on top of it.
			if(enableLighting && Common.IsLightingEnabled)
			{
				_shading = new Rectangle();
				_shading.Width = face.Width;
				_shading.Height = face.Height;
				_shading.Fill = new SolidColorBrush(Colors.Black);
				_shading.Opacity = 0;

				Children.Add(_shading);

			}

			CacheMode = new BitmapCache();

			this.TransformedNormal = new Vector3();
			this.IsBillboard = false;
			this.IsHighlighted = false;

			this.TransformedVertices = new Matrix3D[4];
			this.TransformedPoints = new Vector3[5];
		}

		public void Dispose()
		{
			// After this the arrays are null, so any position, rotation or scale setter would fail
			// inside UpdateTransformedVertices.
			this.TransformedNormal = null;
			this.TransformedVertices = null;
			this.TransformedPoints = null;
			this.Children.Clear();

			this._shading = null;
			this._content = null;

			this.Projection = null;
			this.CacheMode = null;
		}

		// set the current Content
		public void SetContent(FrameworkElement face)
		{
			// The old content is removed before the new one is appended; content set after
			// construction lands above the shading rectangle, since later children draw on top.
			if(_content != null)
			{
				if(this.Children.Contains(_content))
					{ this.Children.Remove(_content); }
			}

			_content = face;
			this.Children.Add(_content);
		}

		// set whether this plane is visible or not
		public void SetVisibility(Visibility newState)
		{
			// Compares with the cached value, not the element's own Visibility, so setting
			// Visibility directly bypasses this check.
			if(_visibility != newState)
			{
				this.Visibility = newState;
				_visibility = newState;
			}
		}
		// set current position
		public void SetPosition(double x, double y, double z)
		{
			_translation.OffsetX = x;
			_translation.OffsetY = y;
			_translation.OffsetZ = z;

			UpdateTransformationMatrix();
		}

		// set plane rotation
		public void SetRotation(double x, double y, double z)
		{
			_rotateX = x;
			_rotateY = y;
			_rotateZ = z;

			UpdateRotationMatrix();
		}

		// set plane scale
		public void SetScale(double scale)
		{
			SetScale(scale, scale, scale);
		}

		// set plane scale
		public void SetScale(double x, double y, double z)
		{
			_scaleX = x;
			_scaleY = y;
			_scaleZ = z;

			UpdateScaleMatrix();
		}

		public void UpdateForBillboard(double rotate)
		{
			if(IsBillboard)
			{
				// Replaces the rotation built from RotateX/Y/Z with a Z spin followed by the
				// camera's rotation, so the face turns with the camera; the next rotation setter
				// overwrites it again. The angle goes to CreateRotationZ with no DegToRad step.
				_rotation = MatrixUtility.CreateRotationZ(rotate);
				_rotation *= Stage.Camera.RotationMatrix;

				UpdateTransformationMatrix();
			}
		}

		/// <summary>
		/// Setters only rebuild _transform; the element on screen changes only when this recomputes
		/// the projection from it and the current camera.
		/// </summary>
		public void Update()
		{
			((Matrix3DProjection)Projection).ProjectionMatrix = Matrix3DFactory.CreateViewportProjection(_transform, Stage.Camera.View,
																					Stage.Camera.Projection,
																					Stage.Camera.Viewport);
		}

		// update the plane's current rotation matrix
		private void UpdateRotationMatrix()
		{
			Matrix3D rotateX = MatrixUtility.CreateRotationX(MatrixUtility.DegToRad(_rotateX));
			Matrix3D rotateY = MatrixUtility.CreateRotationY(MatrixUtility.DegToRad(_rotateY));
			Matrix3D rotateZ = MatrixUtility.CreateRotationZ(MatrixUtility.DegToRad(_rotateZ));

			// Angles are converted from degrees and combined X, then Y, then Z through
			// ApplyMatrixToMatrix.
			_rotation = MatrixUtility.ApplyMatrixToMatrix(rotateX, rotateY);
			_rotation = MatrixUtility.ApplyMatrixToMatrix(_rotation, rotateZ);

			UpdateTransformationMatrix();
		}

		// update the plane's current scale matrix
		private void UpdateScaleMatrix()
		{
			_scale = MatrixUtility.CreateScale(_scaleX, _scaleY, _scaleZ);
			UpdateTransformationMatrix();
		}

		// update the main transformation matrix
		private void UpdateTransformationMatrix()
		{
			// Order is centre, scale, rotate, translate: for a 200 by 100 face the first step
			// shifts by (-100, -50, 0), so scaling and rotation turn about the face's middle
			// before it moves to its position.
			_transform = MatrixUtility.CreateTranslation(-Width * .5, -Height * .5, 0);
			_transform = MatrixUtility.ApplyMatrixToMatrix(_transform, _scale);
			_transform = MatrixUtility.ApplyMatrixToMatrix(_transform, _rotation);
			_transform = MatrixUtility.ApplyMatrixToMatrix(_transform, _translation);

			UpdateTransformedVertices();
		}


		private void UpdateTransformedVertices()
		{
			// Only slot 0 is filled; it repeats the chain without the centring offset, so it
			// follows the face's pivot rather than a corner.
			this.TransformedVertices[0] = MatrixUtility.CreateTranslation(0, 0, 0);
			this.TransformedVertices[0] = MatrixUtility.ApplyMatrixToMatrix(this.TransformedVertices[0], _scale);
			this.TransformedVertices[0] = MatrixUtility.ApplyMatrixToMatrix(this.TransformedVertices[0], _rotation);
			this.TransformedVertices[0] = MatrixUtility.ApplyMatrixToMatrix(this.TransformedVertices[0], _translation);
		}
	}
}

using System;
using System.Windows;
using System.Windows.Media.Media3D;
using Tornado;

namespace CubeTest.Components
{
	/// <summary>
	/// Matrix builders and transforms for Matrix3D's row-vector convention: a point is a row,
	/// so in a * b the matrix a is applied first.
	/// </summary>
	public static class MatrixUtility
	{
		public static Matrix3D CreateTranslation(double x, double y, double z)
		{
			Matrix3D m = Matrix3D.Identity;
			m.OffsetX = x;
			m.OffsetY = y;
			m.OffsetZ = z;
			return m;
		}

		public static Matrix3D CreateScale(double x, double y, double z)
		{
			Matrix3D m = Matrix3D.Identity;
			m.M11 = x;
			m.M22 = y;
			m.M33 = z;
			return m;
		}

		/// <summary>
		/// Rotations take radians.
		/// </summary>
		public static Matrix3D CreateRotationX(double angle)
		{
			Matrix3D m = Matrix3D.Identity;
			m.M22 = Math.Cos(angle);
			m.M23 = Math.Sin(angle);
			m.M32 = -Math.Sin(angle);
			m.M33 = Math.Cos(angle);
			return m;
		}

		public static Matrix3D CreateRotationY(double angle)
		{
			Matrix3D m = Matrix3D.Identity;
			m.M11 = Math.Cos(angle);
			m.M13 = -Math.Sin(angle);
			m.M31 = Math.Sin(angle);
			m.M33 = Math.Cos(angle);
			return m;
		}

		public static Matrix3D CreateRotationZ(double angle)
		{
			Matrix3D m = Matrix3D.Identity;
			m.M11 = Math.Cos(angle);
			m.M12 = Math.Sin(angle);
			m.M21 = -Math.Sin(angle);
			m.M22 = Math.Cos(angle);
			return m;
		}

		public static double DegToRad(double degrees)
		{
			return degrees * Math.PI / 180.0;
		}

		public static Matrix3D ApplyMatrixToMatrix(Matrix3D a, Matrix3D b)
		{
			return a * b;
		}

		public static Matrix3D Clone(Matrix3D m)
		{
			return m;
		}

		/// <summary>
		/// Projects the matrix's offset to the screen: X and Y in pixels from the top left, Z the
		/// depth in front of the camera.
		/// </summary>
		public static Vector3 TransformTo2D(Matrix3D matrix, Matrix3D viewProjection, Size size)
		{
			Matrix3D p = CreateTranslation(matrix.OffsetX, matrix.OffsetY, matrix.OffsetZ) * viewProjection;
			return new Vector3((p.OffsetX / p.M44 + 1) * size.Width * 0.5, (1 - p.OffsetY / p.M44) * size.Height * 0.5, p.M44);
		}

		/// <summary>
		/// Rotates a normal by the body's orientation.
		/// </summary>
		public static Vector3 TransformNormal(Vector3 normal, Quaternion q)
		{
			// v' = v + 2r(u x v) + 2u x (u x v), with u the quaternion's vector part.
			double cx = q.J * normal.Z - q.K * normal.Y;
			double cy = q.K * normal.X - q.I * normal.Z;
			double cz = q.I * normal.Y - q.J * normal.X;
			return new Vector3(
				normal.X + 2 * (q.R * cx + q.J * cz - q.K * cy),
				normal.Y + 2 * (q.R * cy + q.K * cx - q.I * cz),
				normal.Z + 2 * (q.R * cz + q.I * cy - q.J * cx));
		}
	}
}

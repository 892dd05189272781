// Stand-in for the Silverlight runtime: Matrix3D (System.Windows.Media.Media3D), a 4x4 matrix for row vectors (point * matrix).
using System;

namespace System.Windows.Media.Media3D
{
	/// <summary>
	/// A 4x4 matrix in Silverlight's layout: points are row vectors multiplied on the left, and
	/// OffsetX/Y/Z is the translation row. The diagonal is stored as its difference from 1, so
	/// new Matrix3D() and default are the identity.
	/// </summary>
	public struct Matrix3D
	{
		private double _m11, _m22, _m33, _m44;

		public Matrix3D(double m11, double m12, double m13, double m14,
			double m21, double m22, double m23, double m24,
			double m31, double m32, double m33, double m34,
			double offsetX, double offsetY, double offsetZ, double m44)
		{
			this._m11 = m11 - 1;
			this.M12 = m12;
			this.M13 = m13;
			this.M14 = m14;
			this.M21 = m21;
			this._m22 = m22 - 1;
			this.M23 = m23;
			this.M24 = m24;
			this.M31 = m31;
			this.M32 = m32;
			this._m33 = m33 - 1;
			this.M34 = m34;
			this.OffsetX = offsetX;
			this.OffsetY = offsetY;
			this.OffsetZ = offsetZ;
			this._m44 = m44 - 1;
		}

		public static Matrix3D Identity => new Matrix3D();

		public double M11 { get => this._m11 + 1; set => this._m11 = value - 1; }
		public double M12 { get; set; }
		public double M13 { get; set; }
		public double M14 { get; set; }
		public double M21 { get; set; }
		public double M22 { get => this._m22 + 1; set => this._m22 = value - 1; }
		public double M23 { get; set; }
		public double M24 { get; set; }
		public double M31 { get; set; }
		public double M32 { get; set; }
		public double M33 { get => this._m33 + 1; set => this._m33 = value - 1; }
		public double M34 { get; set; }
		public double OffsetX { get; set; }
		public double OffsetY { get; set; }
		public double OffsetZ { get; set; }
		public double M44 { get => this._m44 + 1; set => this._m44 = value - 1; }

		/// <summary>Replaces this matrix with its inverse; throws if it has none.</summary>
		public void Invert()
		{
			double[] inverse;
			if (!Inverse(this.ToArray(), out inverse))
			{
				throw new InvalidOperationException("Matrix3D is not invertible.");
			}
			this = FromArray(inverse);
		}

		/// <summary>The product a * b: apply a, then b.</summary>
		public static Matrix3D operator *(Matrix3D a, Matrix3D b)
		{
			double[] x = a.ToArray();
			double[] y = b.ToArray();
			double[] r = new double[16];
			for (int row = 0; row < 4; row++)
			{
				for (int col = 0; col < 4; col++)
				{
					r[row * 4 + col] = x[row * 4] * y[col] + x[row * 4 + 1] * y[4 + col] + x[row * 4 + 2] * y[8 + col] + x[row * 4 + 3] * y[12 + col];
				}
			}
			return FromArray(r);
		}

		private double[] ToArray()
		{
			return new double[]
			{
				this.M11, this.M12, this.M13, this.M14,
				this.M21, this.M22, this.M23, this.M24,
				this.M31, this.M32, this.M33, this.M34,
				this.OffsetX, this.OffsetY, this.OffsetZ, this.M44
			};
		}

		private static Matrix3D FromArray(double[] a)
		{
			return new Matrix3D(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], a[11], a[12], a[13], a[14], a[15]);
		}

		/// <summary>The inverse by cofactors from the 2x2 minors of the top and bottom row pairs; false when singular.</summary>
		private static bool Inverse(double[] a, out double[] b)
		{
			double s0 = a[0] * a[5] - a[4] * a[1];
			double s1 = a[0] * a[6] - a[4] * a[2];
			double s2 = a[0] * a[7] - a[4] * a[3];
			double s3 = a[1] * a[6] - a[5] * a[2];
			double s4 = a[1] * a[7] - a[5] * a[3];
			double s5 = a[2] * a[7] - a[6] * a[3];
			double c5 = a[10] * a[15] - a[14] * a[11];
			double c4 = a[9] * a[15] - a[13] * a[11];
			double c3 = a[9] * a[14] - a[13] * a[10];
			double c2 = a[8] * a[15] - a[12] * a[11];
			double c1 = a[8] * a[14] - a[12] * a[10];
			double c0 = a[8] * a[13] - a[12] * a[9];
			double det = s0 * c5 - s1 * c4 + s2 * c3 + s3 * c2 - s4 * c1 + s5 * c0;
			b = null;
			if (det == 0 || double.IsNaN(det) || double.IsInfinity(det))
			{
				return false;
			}
			double k = 1.0 / det;
			b = new double[]
			{
				(a[5] * c5 - a[6] * c4 + a[7] * c3) * k,
				(-a[1] * c5 + a[2] * c4 - a[3] * c3) * k,
				(a[13] * s5 - a[14] * s4 + a[15] * s3) * k,
				(-a[9] * s5 + a[10] * s4 - a[11] * s3) * k,
				(-a[4] * c5 + a[6] * c2 - a[7] * c1) * k,
				(a[0] * c5 - a[2] * c2 + a[3] * c1) * k,
				(-a[12] * s5 + a[14] * s2 - a[15] * s1) * k,
				(a[8] * s5 - a[10] * s2 + a[11] * s1) * k,
				(a[4] * c4 - a[5] * c2 + a[7] * c0) * k,
				(-a[0] * c4 + a[1] * c2 - a[3] * c0) * k,
				(a[12] * s4 - a[13] * s2 + a[15] * s0) * k,
				(-a[8] * s4 + a[9] * s2 - a[11] * s0) * k,
				(-a[4] * c3 + a[5] * c1 - a[6] * c0) * k,
				(a[0] * c3 - a[1] * c1 + a[2] * c0) * k,
				(-a[12] * s3 + a[13] * s1 - a[14] * s0) * k,
				(a[8] * s3 - a[9] * s1 + a[10] * s0) * k
			};
			return true;
		}
	}
}

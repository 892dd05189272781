/*
 * An immutable three-component double vector whose operators and methods all return new values and
 * never change an operand; engine code reads a mutable Vector3 into one through Vector3.V and
 * writes the result back with Vector3.Set.
 */
using System;

namespace Tornado
{
	/// <summary>The engine's own value-type vector for inner loops, so the solver allocates nothing.</summary>
	internal readonly struct Vec
	{
		public readonly double X;
		public readonly double Y;
		public readonly double Z;

		public static readonly Vec Zero = new Vec(0, 0, 0);

		public Vec(double x, double y, double z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		public static Vec operator +(Vec a, Vec b)
		{
			return new Vec(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vec operator -(Vec a, Vec b)
		{
			return new Vec(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Vec operator -(Vec a)
		{
			return new Vec(-a.X, -a.Y, -a.Z);
		}

		public static Vec operator *(Vec a, double s)
		{
			return new Vec(a.X * s, a.Y * s, a.Z * s);
		}

		public double Dot(Vec b)
		{
			return this.X * b.X + this.Y * b.Y + this.Z * b.Z;
		}

		/// <summary>
		/// Right-handed cross product: for example (1,0,0) crossed with (0,1,0) gives (0, 0, 1·1 −
		/// 0·0) = (0,0,1).
		/// </summary>
		public Vec Cross(Vec b)
		{
			return new Vec(this.Y * b.Z - this.Z * b.Y, this.Z * b.X - this.X * b.Z, this.X * b.Y - this.Y * b.X);
		}

		public double LengthSquared
		{
			get { return this.Dot(this); }
		}

		public double Length
		{
			get { return Math.Sqrt(this.Dot(this)); }
		}

		/// <summary>The unit vector this way (a zero vector stays).</summary>
		public Vec Unit()
		{
			// Any vector shorter than 1e-12, not only an exact zero, comes back unscaled, so the
			// result is not always of unit length.
			double l = this.Length;
			return l > 1e-12 ? this * (1 / l) : this;
		}
	}
}

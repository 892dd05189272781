using System;

namespace Tornado
{
	/// <summary>A mutable 3D vector; callers share it by reference and change its fields in place.</summary>
	public class Vector3
	{
		public double X;
		public double Y;
		public double Z;

		public Vector3()
		{
		}

		public Vector3(double x, double y, double z)
		{
			this.X = x;
			this.Y = y;
			this.Z = z;
		}

		/// <summary>A copy of the other vector.</summary>
		public Vector3(Vector3 other)
		{
			this.X = other.X;
			this.Y = other.Y;
			this.Z = other.Z;
		}

		/// <summary>Subtracts the other vector from this one in place.</summary>
		public void Subtract(Vector3 other)
		{
			this.X -= other.X;
			this.Y -= other.Y;
			this.Z -= other.Z;
		}

		/// <summary>This minus the other as a new vector.</summary>
		public Vector3 SubtractNew(Vector3 other)
		{
			return new Vector3(this.X - other.X, this.Y - other.Y, this.Z - other.Z);
		}

		/// <summary>Scales this to unit length in place (a zero vector stays).</summary>
		public void Normalize()
		{
			double l = Math.Sqrt(this.X * this.X + this.Y * this.Y + this.Z * this.Z);
			if (l > 0)
			{
				this.X /= l;
				this.Y /= l;
				this.Z /= l;
			}
		}

		public static double DotProduct(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		internal Vec V
		{
			get { return new Vec(this.X, this.Y, this.Z); }
		}

		internal void Set(Vec v)
		{
			this.X = v.X;
			this.Y = v.Y;
			this.Z = v.Z;
		}
	}
}

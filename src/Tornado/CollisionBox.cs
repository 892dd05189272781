namespace Tornado
{
	/// <summary>A box given by its half-sizes along the body's axes.</summary>
	public class CollisionBox : CollisionPrimitive
	{
		public Vector3 HalfSize = new Vector3();

		public void SetHalfSize(double x, double y, double z)
		{
			this.HalfSize.X = x;
			this.HalfSize.Y = y;
			this.HalfSize.Z = z;
		}

		internal double Half(int i)
		{
			return i == 0 ? this.HalfSize.X : (i == 1 ? this.HalfSize.Y : this.HalfSize.Z);
		}

		/// <summary>Half the box's extent along a world direction.</summary>
		internal double ProjectedRadius(Vec axis)
		{
			return this.HalfSize.X * System.Math.Abs(this.AxisX.Dot(axis)) + this.HalfSize.Y * System.Math.Abs(this.AxisY.Dot(axis)) + this.HalfSize.Z * System.Math.Abs(this.AxisZ.Dot(axis));
		}

		/// <summary>A corner in world space; bits 0, 1, 2 of index pick the signs.</summary>
		internal Vec Corner(int index)
		{
			return this.WorldCentre + this.AxisX * ((index & 1) != 0 ? this.HalfSize.X : -this.HalfSize.X) + this.AxisY * ((index & 2) != 0 ? this.HalfSize.Y : -this.HalfSize.Y) + this.AxisZ * ((index & 4) != 0 ? this.HalfSize.Z : -this.HalfSize.Z);
		}
	}
}

namespace Tornado
{
	/// <summary>
	/// A 3x4 body-to-world transform by rows: M0 M1 M2 / M4 M5 M6 / M8 M9 M10 are the rotation
	/// and M3, M7, M11 the translation.
	/// </summary>
	public class TransformMatrix
	{
		public double M0, M1, M2, M3, M4, M5, M6, M7, M8, M9, M10, M11;

		internal void Set(Matrix3 rot, Vector3 position)
		{
			double[] e = rot.E;
			this.M0 = e[0];
			this.M1 = e[1];
			this.M2 = e[2];
			this.M3 = position.X;
			this.M4 = e[3];
			this.M5 = e[4];
			this.M6 = e[5];
			this.M7 = position.Y;
			this.M8 = e[6];
			this.M9 = e[7];
			this.M10 = e[8];
			this.M11 = position.Z;
		}
	}
}

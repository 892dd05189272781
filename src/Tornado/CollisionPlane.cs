namespace Tornado
{
	/// <summary>
	/// An immovable half-space: the points p with p·Direction >= Offset are outside it, so the
	/// floor is (0, 1, 0) / 0 and a ceiling at 60 is (0, -1, 0) / -60. Direction is a unit vector.
	/// </summary>
	public class CollisionPlane
	{
		public Vector3 Direction = new Vector3(0, 1, 0);
		public double Offset;
	}
}

namespace Tornado
{
	/// <summary>A sphere of the given radius centred on its body.</summary>
	public class CollisionSphere : CollisionPrimitive
	{
		public double Radius;
	}
}

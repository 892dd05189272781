namespace Tornado
{
	/// <summary>
	/// One contact point. Normal is a unit vector pushing Body0 away from Body1 (Body1 may be null
	/// for the immovable plane); Penetration is the overlap along it, negative for a small gap.
	/// The remaining fields are the resolver's per-step working data.
	/// </summary>
	internal class Contact
	{
		public RigidBody Body0;
		public RigidBody Body1;
		public Vec Point;
		public Vec Normal;
		public double Penetration;
		public double Friction;
		public double Restitution;

		public bool Active;
		public bool Moves0;
		public bool Moves1;
		public Vec R0, R1, Tangent1, Tangent2;
		public Vec AngularN0, AngularN1;
		public double NormalMass, TangentMass1, TangentMass2;
		public double TargetVelocity;
		public double NormalImpulse, TangentImpulse1, TangentImpulse2;
	}
}

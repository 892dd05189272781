namespace Tornado
{
	/// <summary>A collision shape attached to a rigid body, centred on the body.</summary>
	public class CollisionPrimitive
	{
		public RigidBody Body;

		// World centre and axes (the body's X, Y, Z) as of the last CalculateInternals.
		internal Vec WorldCentre;
		internal Vec AxisX = new Vec(1, 0, 0);
		internal Vec AxisY = new Vec(0, 1, 0);
		internal Vec AxisZ = new Vec(0, 0, 1);

		private readonly Matrix3 _rot = new Matrix3();

		/// <summary>
		/// Takes the primitive's world transform from its body; call it after the body moves.
		/// </summary>
		public void CalculateInternals()
		{
			this._rot.SetRotation(this.Body.Orientation);
			this.WorldCentre = this.Body.Position.V;
			this.AxisX = this._rot.Column(0);
			this.AxisY = this._rot.Column(1);
			this.AxisZ = this._rot.Column(2);
		}

		internal Vec Axis(int i)
		{
			return i == 0 ? this.AxisX : (i == 1 ? this.AxisY : this.AxisZ);
		}
	}
}

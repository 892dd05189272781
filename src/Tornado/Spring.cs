namespace Tornado
{
	/// <summary>
	/// A damped spring of zero rest length from a point p on the body it acts on to a point q on
	/// another body: F = -stiffness (p - q) - damping (velocity of p). The anchors the game hangs
	/// things from are moved by hand, so their body velocity means nothing and is not used. The
	/// damping acts along the spring's line (a dashpot), so a hanging body still swings from side
	/// to side like a pendulum while its bouncing is damped.
	/// </summary>
	public class Spring
	{
		private Vector3 _localPoint;
		private RigidBody _other;
		private Vector3 _otherPoint;
		private readonly double _stiffness;
		private readonly double _damping;

		/// <param name="localPoint">The attachment point in the acted-on body's space.</param>
		/// <param name="other">The body the spring is anchored to (it feels no force).</param>
		/// <param name="otherPoint">The anchor point in the other body's space.</param>
		public Spring(Vector3 localPoint, RigidBody other, Vector3 otherPoint, double stiffness, double damping)
		{
			this._localPoint = new Vector3(localPoint);
			this._other = other;
			this._otherPoint = new Vector3(otherPoint);
			this._stiffness = stiffness;
			this._damping = damping;
		}

		/// <summary>Adds the spring's force on body, at its point, for the next Integrate.</summary>
		public void UpdateForce(RigidBody body, double duration)
		{
			Vec p = body.PointToWorld(this._localPoint.V);
			Vec q = this._other.PointToWorld(this._otherPoint.V);
			Vec stretch = p - q;
			Vec relative = body.VelocityAt(p);
			double length = stretch.Length;
			if (length > 1e-9)
			{
				Vec line = stretch * (1 / length);
				relative = line * relative.Dot(line);
			}
			body.AddForceAtPoint(stretch * -this._stiffness - relative * this._damping, p);
		}

		public void Dispose()
		{
			this._other = null;
			this._localPoint = null;
			this._otherPoint = null;
		}
	}
}

using System;

namespace Tornado
{
	/// <summary>
	/// A rigid body, integrated by semi-implicit Euler. Rotation is its angular velocity in
	/// radians per second about the world axes. A sleeping body is not integrated and keeps still
	/// until a contact, a force or SetAwake(true) wakes it.
	/// </summary>
	public class RigidBody
	{
		/// <summary>Awake bodies whose Motion drops below this fall asleep.</summary>
		public static double SleepEpsilon = 0.3;

		// AccumulatedRotation units per radian: degrees times 4, so a whole turn adds 1440.
		private const double RotationUnitsPerRadian = 180 / Math.PI * 4;

		public Vector3 Position = new Vector3();
		public Quaternion Orientation = new Quaternion(1, 0, 0, 0);
		public Vector3 Velocity = new Vector3();
		public Vector3 Rotation = new Vector3();

		/// <summary>Constant acceleration applied every step (gravity, or the anchors' lift).</summary>
		public Vector3 Acceleration = new Vector3();

		/// <summary>The velocity before this step's integration.</summary>
		public Vector3 LastFrameVelocity = new Vector3();

		/// <summary>
		/// Turning added up per world axis in degrees times 4 (a whole turn is 1440); the caller
		/// may take whole turns off it in place.
		/// </summary>
		public Vector3 AccumulatedRotation = new Vector3();

		public int Index;

		/// <summary>The recency-weighted average of v·v + w·w that decides sleep.</summary>
		public double Motion { get; set; }

		/// <summary>This step's v·v + w·w, measured after integration (0 while asleep).</summary>
		public double CurrentMotion { get; private set; }

		public bool IsAwake { get; private set; } = true;

		internal double InverseMass = 1;
		internal Matrix3 InverseInertiaWorld = new Matrix3();

		// Solver scratch: velocity, spin and the moves made while contacts are resolved.
		internal Vec SolverVelocity, SolverRotation, SolverMove, SolverTurn;
		internal int SolverStamp = -1, SolverWoken = -1;

		private Matrix3 _inverseInertia = new Matrix3();
		private readonly Matrix3 _rotation = new Matrix3();
		private readonly TransformMatrix _transform = new TransformMatrix();
		private double _linearDamping = 1, _angularDamping = 1;
		private Vec _force, _torque;
		private bool _canSleep = true;

		public RigidBody()
		{
			this._inverseInertia.SetDiagonal(1, 1, 1);
			this.Motion = 2 * SleepEpsilon;
			this.CalculateDerivedData();
		}

		/// <summary>The mass; zero or less makes the body immovable.</summary>
		public double Mass
		{
			get { return this.InverseMass > 0 ? 1 / this.InverseMass : double.PositiveInfinity; }
			set { this.InverseMass = value > 0 ? 1 / value : 0; }
		}

		/// <summary>The body-to-world transform, rebuilt from Position and Orientation when read.</summary>
		public TransformMatrix TransformMatrix
		{
			get
			{
				this._rotation.SetRotation(this.Orientation);
				this._transform.Set(this._rotation, this.Position);
				return this._transform;
			}
		}

		/// <summary>Whether the body may sleep; one that cannot ignores SetAwake(false).</summary>
		public bool CanSleep
		{
			get { return this._canSleep; }
			set { this.SetCanSleep(value); }
		}

		public void SetCanSleep(bool canSleep)
		{
			this._canSleep = canSleep;
			if (!canSleep)
			{
				this.SetAwake(true);
			}
		}

		/// <summary>
		/// Waking gives a sleeping body a Motion of twice SleepEpsilon so it is not put straight
		/// back to sleep; sleeping stops it dead. A body that cannot sleep stays awake.
		/// </summary>
		public void SetAwake(bool awake)
		{
			if (awake)
			{
				if (!this.IsAwake)
				{
					this.IsAwake = true;
					this.Motion = 2 * SleepEpsilon;
				}
			}
			else if (this._canSleep)
			{
				this.IsAwake = false;
				this.Velocity.Set(Vec.Zero);
				this.Rotation.Set(Vec.Zero);
				this.CurrentMotion = 0;
			}
		}

		/// <summary>Sets the body-space inertia tensor.</summary>
		public void SetInertiaTensor(Matrix3 inertiaTensor)
		{
			this._inverseInertia = inertiaTensor.Inverse();
			this.CalculateDerivedData();
		}

		/// <summary>Velocity and rotation are multiplied by damping^duration each step (1 is none).</summary>
		public void SetDamping(double linearDamping, double angularDamping)
		{
			this._linearDamping = linearDamping;
			this._angularDamping = angularDamping;
		}

		/// <summary>Normalises the orientation and rebuilds the transform and world inverse inertia.</summary>
		public void CalculateDerivedData()
		{
			this.Orientation.MakeUnit();
			this._rotation.SetRotation(this.Orientation);
			this._transform.Set(this._rotation, this.Position);
			this.InverseInertiaWorld.SetRotated(this._rotation, this._inverseInertia);
		}

		/// <summary>Adds a world force at a world point for the next Integrate, waking the body.</summary>
		internal void AddForceAtPoint(Vec force, Vec point)
		{
			this.SetAwake(true);
			this._force = this._force + force;
			this._torque = this._torque + (point - this.Position.V).Cross(force);
		}

		/// <summary>
		/// Advances an awake body by duration under Acceleration and the added forces, which are
		/// then cleared, and updates its Motion and sleep.
		/// </summary>
		public void Integrate(double duration)
		{
			this.LastFrameVelocity.Set(this.Velocity.V);
			if (this.IsAwake && duration > 0)
			{
				Vec v = this.Velocity.V + (this.Acceleration.V + this._force * this.InverseMass) * duration;
				Vec w = this.Rotation.V + this.InverseInertiaWorld.Transform(this._torque) * duration;
				v = v * Math.Pow(this._linearDamping, duration);
				w = w * Math.Pow(this._angularDamping, duration);
				this.Velocity.Set(v);
				this.Rotation.Set(w);
				this.Position.Set(this.Position.V + v * duration);
				this.Orientation = this.Orientation.Turned(w * duration);
				this.AccumulatedRotation.Set(this.AccumulatedRotation.V + w * (duration * RotationUnitsPerRadian));
				this.CalculateDerivedData();
				this.CurrentMotion = v.LengthSquared + w.LengthSquared;
				if (this._canSleep)
				{
					double bias = Math.Pow(0.5, duration);
					this.Motion = Math.Min(bias * this.Motion + (1 - bias) * this.CurrentMotion, 10 * SleepEpsilon);
					if (this.Motion < SleepEpsilon)
					{
						this.SetAwake(false);
					}
				}
			}
			this._force = this._torque = Vec.Zero;
		}

		internal Vec PointToWorld(Vec local)
		{
			this._rotation.SetRotation(this.Orientation);
			return this.Position.V + this._rotation.Transform(local);
		}

		/// <summary>The velocity of the body's material at a world point.</summary>
		internal Vec VelocityAt(Vec point)
		{
			return this.Velocity.V + this.Rotation.V.Cross(point - this.Position.V);
		}
	}
}

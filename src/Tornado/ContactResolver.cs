using System;

namespace Tornado
{
	/// <summary>
	/// Resolves a step's contacts: velocities by sequential, clamped normal and friction impulses
	/// (warm-started from the last step, bouncing on impacts), then overlaps by moving and turning
	/// the bodies apart. A sleeper touched by an awake body holds still like the floor unless the
	/// contact moves faster than WakeSpeed, which wakes it.
	/// </summary>
	public class ContactResolver
	{
		/// <summary>How many contacts the last ResolveContacts call was given (a debug counter).</summary>
		public static int TestCount;

		// Speeds at a contact that wake a sleeper and that bounce (slower closings just stop);
		// the pass limits of the two phases, which stop early once converged; how near a contact
		// must be to last step's to start from its impulse, and with what share of it; the share
		// of an overlap one position pass removes and the most it may turn a body (radians).
		private const double WakeSpeed = 1, BounceSpeed = 1;
		private const int MaxVelocityPasses = 100, MaxPositionPasses = 40;
		private const double MatchDistance = 0.2, WarmFactor = 1;
		private const double PositionRelaxation = 0.8, MaxCorrectionTurn = 0.05;

		private readonly int _iterations;
		private readonly double _velocityEpsilon;
		private readonly double _positionEpsilon;
		private int _stamp;
		private RigidBody[] _bodies = new RigidBody[32];
		private int _bodyCount;

		// Last step's impulses, by body pair and contact offset, to start this step's from.
		private Remembered[] _memory = new Remembered[64];
		private int _memoryCount;

		private struct Remembered
		{
			public RigidBody Body0, Body1;
			public Vec R0, Normal, Friction;
			public double Impulse;
		}

		public ContactResolver(int iterations, double velocityEpsilon, double positionEpsilon)
		{
			this._iterations = iterations;
			this._velocityEpsilon = velocityEpsilon;
			this._positionEpsilon = positionEpsilon;
		}

		public void ResolveContacts(CollisionData data, double duration)
		{
			int count = data.Count;
			TestCount = count;
			if (count == 0 || duration <= 0)
			{
				this._memoryCount = 0;
				return;
			}
			Contact[] contacts = data.Contacts;
			this._stamp++;
			this._bodyCount = 0;

			// Wake sleeping bodies that are hit hard enough; the rest stay as they are.
			for (int i = 0; i < count; i++)
			{
				Contact c = contacts[i];
				bool awake0 = c.Body0 != null && c.Body0.IsAwake;
				bool awake1 = c.Body1 != null && c.Body1.IsAwake;
				c.Active = awake0 || awake1;
				if (c.Active && c.Body0 != null && c.Body1 != null && awake0 != awake1)
				{
					Vec relative = c.Body0.VelocityAt(c.Point) - c.Body1.VelocityAt(c.Point);
					if (relative.LengthSquared > WakeSpeed * WakeSpeed)
					{
						// Its contacts with other sleepers were never made, so it takes impulses
						// now but is not pushed into them.
						RigidBody sleeper = awake0 ? c.Body1 : c.Body0;
						sleeper.SetAwake(true);
						sleeper.SolverWoken = this._stamp;
					}
				}
			}
			for (int i = 0; i < count; i++)
			{
				if (contacts[i].Active)
				{
					this.Prepare(contacts[i], duration);
				}
			}
			// Bounce targets are set from the velocities before any impulse, so warm starting
			// comes after all of them.
			for (int i = 0; i < count; i++)
			{
				if (contacts[i].Active)
				{
					this.WarmStart(contacts[i]);
				}
			}
			this.SolveVelocities(contacts, count);
			this.Remember(contacts, count);
			this.SolvePositions(contacts, count);

			for (int i = 0; i < this._bodyCount; i++)
			{
				RigidBody body = this._bodies[i];
				body.Velocity.Set(body.SolverVelocity);
				body.Rotation.Set(body.SolverRotation);
				body.Position.Set(body.Position.V + body.SolverMove);
				if (body.SolverTurn.LengthSquared > 0)
				{
					body.Orientation = body.Orientation.Turned(body.SolverTurn);
				}
				body.CalculateDerivedData();
				this._bodies[i] = null;
			}
		}

		/// <summary>Registers an awake body once per call and loads its scratch state.</summary>
		private bool Enlist(RigidBody body)
		{
			if (body == null || !body.IsAwake)
			{
				return false;
			}
			if (body.SolverStamp != this._stamp)
			{
				body.SolverStamp = this._stamp;
				body.SolverVelocity = body.Velocity.V;
				body.SolverRotation = body.Rotation.V;
				body.SolverMove = Vec.Zero;
				body.SolverTurn = Vec.Zero;
				if (this._bodyCount == this._bodies.Length)
				{
					Array.Resize(ref this._bodies, this._bodyCount * 2);
				}
				this._bodies[this._bodyCount++] = body;
			}
			return true;
		}

		private void Prepare(Contact c, double duration)
		{
			c.Moves0 = this.Enlist(c.Body0);
			c.Moves1 = this.Enlist(c.Body1);
			Vec n = c.Normal;
			c.R0 = c.Body0 != null ? c.Point - c.Body0.Position.V : Vec.Zero;
			c.R1 = c.Body1 != null ? c.Point - c.Body1.Position.V : Vec.Zero;
			// Any two unit tangents at right angles to the normal.
			Vec t1 = Math.Abs(n.X) > 0.57 ? new Vec(n.Y, -n.X, 0) : new Vec(0, n.Z, -n.Y);
			t1 = t1.Unit();
			c.Tangent1 = t1;
			c.Tangent2 = n.Cross(t1);
			c.NormalMass = this.EffectiveMass(c, n, out c.AngularN0, out c.AngularN1);
			c.TangentMass1 = this.EffectiveMass(c, c.Tangent1, out _, out _);
			c.TangentMass2 = this.EffectiveMass(c, c.Tangent2, out _, out _);
			double closing = this.RelativeVelocity(c).Dot(n);
			if (c.Penetration < 0)
			{
				// A small gap: the bodies may close by exactly that gap this step.
				c.TargetVelocity = c.Penetration / duration;
			}
			else
			{
				c.TargetVelocity = closing < -BounceSpeed ? -closing * c.Restitution : 0;
			}
		}

		/// <summary>Starts from the impulses of last step's matching contact, if any.</summary>
		private void WarmStart(Contact c)
		{
			c.NormalImpulse = c.TangentImpulse1 = c.TangentImpulse2 = 0;
			int best = -1;
			double nearest = MatchDistance * MatchDistance;
			for (int i = 0; i < this._memoryCount; i++)
			{
				ref Remembered m = ref this._memory[i];
				if (m.Body0 == c.Body0 && m.Body1 == c.Body1 && m.Impulse > 0 && m.Normal.Dot(c.Normal) > 0.95 && (m.R0 - c.R0).LengthSquared < nearest)
				{
					nearest = (m.R0 - c.R0).LengthSquared;
					best = i;
				}
			}
			if (best >= 0)
			{
				// Each remembered impulse is handed on once.
				ref Remembered m = ref this._memory[best];
				c.NormalImpulse = m.Impulse * WarmFactor;
				c.TangentImpulse1 = m.Friction.Dot(c.Tangent1) * WarmFactor;
				c.TangentImpulse2 = m.Friction.Dot(c.Tangent2) * WarmFactor;
				m.Impulse = 0;
				ApplyImpulse(c, c.Normal * c.NormalImpulse + c.Tangent1 * c.TangentImpulse1 + c.Tangent2 * c.TangentImpulse2);
			}
		}

		private void Remember(Contact[] contacts, int count)
		{
			this._memoryCount = 0;
			for (int i = 0; i < count; i++)
			{
				Contact c = contacts[i];
				if (c.Active && c.NormalImpulse > 0)
				{
					if (this._memoryCount == this._memory.Length)
					{
						Array.Resize(ref this._memory, this._memoryCount * 2);
					}
					this._memory[this._memoryCount++] = new Remembered { Body0 = c.Body0, Body1 = c.Body1, R0 = c.R0, Normal = c.Normal, Friction = c.Tangent1 * c.TangentImpulse1 + c.Tangent2 * c.TangentImpulse2, Impulse = c.NormalImpulse };
				}
			}
		}

		/// <summary>The impulse per unit velocity change along direction, and each body's turn per impulse.</summary>
		private double EffectiveMass(Contact c, Vec direction, out Vec angular0, out Vec angular1)
		{
			double k = 0;
			angular0 = angular1 = Vec.Zero;
			if (c.Moves0)
			{
				angular0 = c.Body0.InverseInertiaWorld.Transform(c.R0.Cross(direction));
				k += c.Body0.InverseMass + angular0.Cross(c.R0).Dot(direction);
			}
			if (c.Moves1)
			{
				angular1 = c.Body1.InverseInertiaWorld.Transform(c.R1.Cross(direction));
				k += c.Body1.InverseMass + angular1.Cross(c.R1).Dot(direction);
			}
			return k > 1e-12 ? 1 / k : 0;
		}

		private Vec RelativeVelocity(Contact c)
		{
			Vec v = Vec.Zero;
			if (c.Body0 != null)
			{
				v = c.Moves0 ? c.Body0.SolverVelocity + c.Body0.SolverRotation.Cross(c.R0) : c.Body0.VelocityAt(c.Point);
			}
			if (c.Body1 != null)
			{
				v = v - (c.Moves1 ? c.Body1.SolverVelocity + c.Body1.SolverRotation.Cross(c.R1) : c.Body1.VelocityAt(c.Point));
			}
			return v;
		}

		private static void ApplyImpulse(Contact c, Vec impulse)
		{
			if (c.Moves0)
			{
				c.Body0.SolverVelocity = c.Body0.SolverVelocity + impulse * c.Body0.InverseMass;
				c.Body0.SolverRotation = c.Body0.SolverRotation + c.Body0.InverseInertiaWorld.Transform(c.R0.Cross(impulse));
			}
			if (c.Moves1)
			{
				c.Body1.SolverVelocity = c.Body1.SolverVelocity - impulse * c.Body1.InverseMass;
				c.Body1.SolverRotation = c.Body1.SolverRotation - c.Body1.InverseInertiaWorld.Transform(c.R1.Cross(impulse));
			}
		}

		private void SolveVelocities(Contact[] contacts, int count)
		{
			int passes = Math.Min(this._iterations, MaxVelocityPasses);
			for (int pass = 0; pass < passes; pass++)
			{
				double largest = 0;
				for (int i = 0; i < count; i++)
				{
					Contact c = contacts[i];
					if (!c.Active || c.NormalMass == 0)
					{
						continue;
					}
					// Normal: push apart, never pull.
					double closing = this.RelativeVelocity(c).Dot(c.Normal);
					double total = Math.Max(0, c.NormalImpulse + (c.TargetVelocity - closing) * c.NormalMass);
					double change = total - c.NormalImpulse;
					c.NormalImpulse = total;
					ApplyImpulse(c, c.Normal * change);
					largest = Math.Max(largest, Math.Abs(change) / c.NormalMass);

					// Friction: oppose sliding, within the friction cone of the normal impulse.
					Vec relative = this.RelativeVelocity(c);
					double f1 = c.TangentImpulse1 - relative.Dot(c.Tangent1) * c.TangentMass1;
					double f2 = c.TangentImpulse2 - relative.Dot(c.Tangent2) * c.TangentMass2;
					double limit = c.Friction * c.NormalImpulse;
					double size = Math.Sqrt(f1 * f1 + f2 * f2);
					if (size > limit)
					{
						f1 *= limit / size;
						f2 *= limit / size;
					}
					Vec friction = c.Tangent1 * (f1 - c.TangentImpulse1) + c.Tangent2 * (f2 - c.TangentImpulse2);
					c.TangentImpulse1 = f1;
					c.TangentImpulse2 = f2;
					ApplyImpulse(c, friction);
					if (c.TangentMass1 > 0)
					{
						largest = Math.Max(largest, friction.Length / c.TangentMass1);
					}
				}
				if (largest < this._velocityEpsilon)
				{
					break;
				}
			}
		}

		/// <summary>The contact's overlap now, after the moves made so far in this call.</summary>
		private static double CurrentPenetration(Contact c)
		{
			Vec move = Vec.Zero;
			if (c.Moves0)
			{
				move = c.Body0.SolverMove + c.Body0.SolverTurn.Cross(c.R0);
			}
			if (c.Moves1)
			{
				move = move - c.Body1.SolverMove - c.Body1.SolverTurn.Cross(c.R1);
			}
			return c.Penetration - move.Dot(c.Normal);
		}

		private void SolvePositions(Contact[] contacts, int count)
		{
			int passes = Math.Min(this._iterations, MaxPositionPasses);
			for (int pass = 0; pass < passes; pass++)
			{
				double deepest = 0;
				for (int i = 0; i < count; i++)
				{
					Contact c = contacts[i];
					if (!c.Active || c.NormalMass == 0)
					{
						continue;
					}
					double depth = CurrentPenetration(c);
					deepest = Math.Max(deepest, depth);
					if (depth <= this._positionEpsilon)
					{
						continue;
					}
					double impulse = (depth - this._positionEpsilon) * PositionRelaxation * c.NormalMass;
					if (c.Moves0 && c.Body0.SolverWoken != this._stamp)
					{
						c.Body0.SolverMove = c.Body0.SolverMove + c.Normal * (impulse * c.Body0.InverseMass);
						c.Body0.SolverTurn = c.Body0.SolverTurn + Limit(c.AngularN0 * impulse);
					}
					if (c.Moves1 && c.Body1.SolverWoken != this._stamp)
					{
						c.Body1.SolverMove = c.Body1.SolverMove - c.Normal * (impulse * c.Body1.InverseMass);
						c.Body1.SolverTurn = c.Body1.SolverTurn - Limit(c.AngularN1 * impulse);
					}
				}
				if (deepest <= this._positionEpsilon * 1.5)
				{
					break;
				}
			}
		}

		private static Vec Limit(Vec turn)
		{
			double size = turn.Length;
			return size > MaxCorrectionTurn ? turn * (MaxCorrectionTurn / size) : turn;
		}
	}
}

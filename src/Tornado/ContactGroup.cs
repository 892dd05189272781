using System.Collections.Generic;

namespace Tornado
{
	/// <summary>
	/// Bodies that settle together. The owner sets CurrentMotion to the members' average motion
	/// each step; Update says whether the group is still moving.
	/// </summary>
	public class ContactGroup
	{
		// The group is calm once its average motion has stayed under CalmMotion for CalmTime seconds.
		private const double CalmMotion = 0.3, CalmTime = 0.25;

		public List<RigidBody> Bodies = new List<RigidBody>();
		public double CurrentMotion;

		private double _calmFor;

		public void Add(RigidBody body)
		{
			if (!this.Bodies.Contains(body))
			{
				this.Bodies.Add(body);
			}
		}

		/// <summary>Takes the body out of the group; a body that is not in it is ignored.</summary>
		public void Remove(RigidBody body)
		{
			this.Bodies.Remove(body);
		}

		/// <summary>True while the group is moving, false once it is calm.</summary>
		public bool Update(double duration)
		{
			if (this.CurrentMotion < CalmMotion)
			{
				this._calmFor += duration;
			}
			else
			{
				this._calmFor = 0;
			}
			return this._calmFor < CalmTime;
		}

		public void Dispose()
		{
			this.Bodies.Clear();
		}
	}
}

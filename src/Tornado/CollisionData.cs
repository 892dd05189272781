using System;

namespace Tornado
{
	/// <summary>
	/// The contacts found in one step and the surface values new contacts take. Contacts are
	/// pooled; the list grows past its first size when a step needs more.
	/// </summary>
	public class CollisionData
	{
		public double Friction;
		public double Restitution;

		/// <summary>Shapes this close get contacts already (penetration negative).</summary>
		public double Tolerance;

		internal Contact[] Contacts;
		internal int Count;

		public CollisionData(int max)
		{
			this.Contacts = new Contact[Math.Max(max, 16)];
		}

		/// <summary>Empties the contact list, making room for at least maxContacts.</summary>
		public void Reset(int maxContacts)
		{
			this.Count = 0;
			this.Grow(maxContacts);
		}

		public void Dispose()
		{
			this.Contacts = new Contact[0];
			this.Count = 0;
		}

		/// <summary>Adds a contact with this data's friction and restitution.</summary>
		internal void Add(RigidBody body0, RigidBody body1, Vec point, Vec normal, double penetration)
		{
			this.Grow(this.Count + 1);
			Contact c = this.Contacts[this.Count];
			if (c == null)
			{
				c = new Contact();
				this.Contacts[this.Count] = c;
			}
			this.Count++;
			c.Body0 = body0;
			c.Body1 = body1;
			c.Point = point;
			c.Normal = normal;
			c.Penetration = penetration;
			c.Friction = this.Friction;
			c.Restitution = this.Restitution;
		}

		private void Grow(int size)
		{
			if (size > this.Contacts.Length)
			{
				Array.Resize(ref this.Contacts, Math.Max(size, this.Contacts.Length * 2));
			}
		}
	}
}

using System;

namespace Tornado
{
	/// <summary>
	/// An orientation as a unit quaternion: R is the real part, I, J, K the vector part, and
	/// (1, 0, 0, 0) is no rotation; body directions turn into world ones as q v q*. The engine
	/// gives a body a new Orientation whenever it turns, so a kept reference stays a snapshot.
	/// </summary>
	public class Quaternion
	{
		public double R;
		public double I;
		public double J;
		public double K;

		public Quaternion(double r, double i, double j, double k)
		{
			this.R = r;
			this.I = i;
			this.J = j;
			this.K = k;
		}

		/// <summary>This turned by a small world-space rotation vector, normalised.</summary>
		internal Quaternion Turned(Vec w)
		{
			// dq = 0.5 * (0, w) * q
			double r = this.R - 0.5 * (w.X * this.I + w.Y * this.J + w.Z * this.K);
			double i = this.I + 0.5 * (w.X * this.R + w.Y * this.K - w.Z * this.J);
			double j = this.J + 0.5 * (w.Y * this.R + w.Z * this.I - w.X * this.K);
			double k = this.K + 0.5 * (w.Z * this.R + w.X * this.J - w.Y * this.I);
			Quaternion q = new Quaternion(r, i, j, k);
			q.MakeUnit();
			return q;
		}

		internal void MakeUnit()
		{
			double d = this.R * this.R + this.I * this.I + this.J * this.J + this.K * this.K;
			if (d < 1e-20)
			{
				this.R = 1;
				this.I = this.J = this.K = 0;
				return;
			}
			d = 1 / Math.Sqrt(d);
			this.R *= d;
			this.I *= d;
			this.J *= d;
			this.K *= d;
		}
	}
}

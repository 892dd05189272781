namespace Tornado
{
	/// <summary>A 3x3 matrix stored by rows, used for inertia tensors and rotations.</summary>
	public class Matrix3
	{
		internal readonly double[] E = new double[9];

		/// <summary>Sets the diagonal and clears the rest.</summary>
		public void SetDiagonal(double a, double b, double c)
		{
			System.Array.Clear(this.E, 0, 9);
			this.E[0] = a;
			this.E[4] = b;
			this.E[8] = c;
		}

		/// <summary>
		/// The inertia tensor of a solid box of the given half-sizes and mass about its centre.
		/// </summary>
		public void SetBlockInertiaTensor(Vector3 halfSize, double mass)
		{
			double x = halfSize.X * halfSize.X, y = halfSize.Y * halfSize.Y, z = halfSize.Z * halfSize.Z;
			this.SetDiagonal(mass * (y + z) / 3, mass * (x + z) / 3, mass * (x + y) / 3);
		}

		internal Vec Transform(Vec v)
		{
			double[] e = this.E;
			return new Vec(e[0] * v.X + e[1] * v.Y + e[2] * v.Z, e[3] * v.X + e[4] * v.Y + e[5] * v.Z, e[6] * v.X + e[7] * v.Y + e[8] * v.Z);
		}

		internal Vec Column(int c)
		{
			return new Vec(this.E[c], this.E[c + 3], this.E[c + 6]);
		}

		/// <summary>
		/// The inverse (by cofactors); a singular matrix gives all zeros, an immovable body.
		/// </summary>
		internal Matrix3 Inverse()
		{
			Matrix3 r = new Matrix3();
			double det = 0;
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					// Cofactor of element (j, i) gives entry (i, j) of the adjugate.
					int r1 = (j + 1) % 3, r2 = (j + 2) % 3, c1 = (i + 1) % 3, c2 = (i + 2) % 3;
					r.E[i * 3 + j] = this.E[r1 * 3 + c1] * this.E[r2 * 3 + c2] - this.E[r1 * 3 + c2] * this.E[r2 * 3 + c1];
				}
				det += this.E[i] * r.E[i * 3];
			}
			for (int i = 0; i < 9; i++)
			{
				r.E[i] = det == 0 ? 0 : r.E[i] / det;
			}
			return r;
		}

		/// <summary>Sets this to the rotation matrix of the unit quaternion.</summary>
		internal void SetRotation(Quaternion q)
		{
			double r = q.R, i = q.I, j = q.J, k = q.K;
			double[] e = this.E;
			e[0] = 1 - 2 * (j * j + k * k);
			e[1] = 2 * (i * j - k * r);
			e[2] = 2 * (i * k + j * r);
			e[3] = 2 * (i * j + k * r);
			e[4] = 1 - 2 * (i * i + k * k);
			e[5] = 2 * (j * k - i * r);
			e[6] = 2 * (i * k - j * r);
			e[7] = 2 * (j * k + i * r);
			e[8] = 1 - 2 * (i * i + j * j);
		}

		/// <summary>
		/// Sets this to rot * body * transpose(rot): a body-space tensor seen in world space.
		/// </summary>
		internal void SetRotated(Matrix3 rot, Matrix3 body)
		{
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					double sum = 0;
					for (int k = 0; k < 3; k++)
					{
						for (int l = 0; l < 3; l++)
						{
							sum += rot.E[i * 3 + k] * body.E[k * 3 + l] * rot.E[j * 3 + l];
						}
					}
					this.E[i * 3 + j] = sum;
				}
			}
		}
	}
}

using System;

namespace Tornado
{
	/// <summary>
	/// Contact generation between pairs of shapes. Each test adds its contacts to the data and
	/// returns how many it added; pairs with no awake body need no work and add none. Shapes
	/// within data.Tolerance of touching get contacts too.
	/// </summary>
	public class IntersectionTests
	{
		private readonly Vec[] _polygon = new Vec[16];
		private readonly Vec[] _clipped = new Vec[16];

		private static bool IsAwake(RigidBody body)
		{
			return body != null && body.IsAwake;
		}

		public int BoxAndHalfSpace(CollisionBox box, CollisionPlane plane, CollisionData data)
		{
			if (!IsAwake(box.Body))
			{
				return 0;
			}
			Vec n = plane.Direction.V;
			if (box.WorldCentre.Dot(n) - box.ProjectedRadius(n) > plane.Offset + data.Tolerance)
			{
				return 0;
			}
			int added = 0;
			for (int i = 0; i < 8; i++)
			{
				Vec corner = box.Corner(i);
				double distance = corner.Dot(n) - plane.Offset;
				if (distance < data.Tolerance)
				{
					data.Add(box.Body, null, corner - n * (distance * 0.5), n, -distance);
					added++;
				}
			}
			return added;
		}

		public int SphereAndHalfSpace(CollisionSphere sphere, CollisionPlane plane, CollisionData data)
		{
			if (!IsAwake(sphere.Body))
			{
				return 0;
			}
			Vec n = plane.Direction.V;
			double distance = sphere.WorldCentre.Dot(n) - plane.Offset - sphere.Radius;
			if (distance >= data.Tolerance)
			{
				return 0;
			}
			data.Add(sphere.Body, null, sphere.WorldCentre - n * (sphere.Radius + distance * 0.5), n, -distance);
			return 1;
		}

		/// <summary>Whether the two spheres overlap; no contact is made.</summary>
		public bool SphereAndSphere(CollisionSphere a, CollisionSphere b)
		{
			double r = a.Radius + b.Radius;
			return (a.Body.Position.V - b.Body.Position.V).LengthSquared < r * r;
		}

		public int SphereAndSphere(CollisionSphere a, CollisionSphere b, CollisionData data)
		{
			if (!IsAwake(a.Body) && !IsAwake(b.Body))
			{
				return 0;
			}
			Vec delta = a.WorldCentre - b.WorldCentre;
			double distance = delta.Length;
			double gap = distance - a.Radius - b.Radius;
			if (gap >= data.Tolerance || distance < 1e-9)
			{
				return 0;
			}
			Vec n = delta * (1 / distance);
			data.Add(a.Body, b.Body, b.WorldCentre + n * (b.Radius + gap * 0.5), n, -gap);
			return 1;
		}

		public int BoxAndSphere(CollisionBox box, CollisionSphere sphere, CollisionData data)
		{
			if (!IsAwake(box.Body) && !IsAwake(sphere.Body))
			{
				return 0;
			}
			// The box point nearest the centre; a centre inside leaves by the nearest face.
			Vec rel = sphere.WorldCentre - box.WorldCentre;
			Vec closest = box.WorldCentre;
			Vec exit = Vec.Zero;
			double exitDepth = double.MaxValue;
			for (int i = 0; i < 3; i++)
			{
				double d = rel.Dot(box.Axis(i)), h = box.Half(i);
				if (Math.Abs(d) > h + sphere.Radius + data.Tolerance)
				{
					return 0;
				}
				if (h - Math.Abs(d) < exitDepth)
				{
					exitDepth = h - Math.Abs(d);
					exit = d < 0 ? -box.Axis(i) : box.Axis(i);
				}
				closest = closest + box.Axis(i) * Math.Max(-h, Math.Min(h, d));
			}
			Vec toBox = closest - sphere.WorldCentre;
			double distance = toBox.Length;
			if (exitDepth >= 0)
			{
				data.Add(box.Body, sphere.Body, sphere.WorldCentre, -exit, exitDepth + sphere.Radius);
			}
			else if (distance - sphere.Radius < data.Tolerance)
			{
				data.Add(box.Body, sphere.Body, closest, toBox * (1 / distance), sphere.Radius - distance);
			}
			else
			{
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Finds the axis of least overlap among the 15 separating-axis candidates. On a face axis
		/// the other box's face is clipped against the reference face, giving up to eight points (four
		/// for a box resting squarely on another); on an edge axis the two nearest edges give one.
		/// </summary>
		public int BoxAndBox(CollisionBox a, CollisionBox b, CollisionData data)
		{
			if (!IsAwake(a.Body) && !IsAwake(b.Body))
			{
				return 0;
			}
			Vec t = b.WorldCentre - a.WorldCentre;
			double reach = a.HalfSize.V.Length + b.HalfSize.V.Length + data.Tolerance;
			if (t.LengthSquared > reach * reach)
			{
				return 0;
			}
			// Axes 0..2 are a's faces, 3..5 b's, 6..14 the crossings of a's and b's edges.
			double bestFace = double.MaxValue, bestEdge = double.MaxValue;
			int face = -1, edge = -1;
			Vec edgeAxis = Vec.Zero;
			for (int k = 0; k < 15; k++)
			{
				Vec axis = k < 3 ? a.Axis(k) : (k < 6 ? b.Axis(k - 3) : a.Axis((k - 6) / 3).Cross(b.Axis((k - 6) % 3)));
				if (k >= 6)
				{
					double length = axis.Length;
					if (length < 1e-3)
					{
						continue;
					}
					axis = axis * (1 / length);
				}
				double overlap = a.ProjectedRadius(axis) + b.ProjectedRadius(axis) - Math.Abs(t.Dot(axis));
				if (overlap < -data.Tolerance)
				{
					return 0;
				}
				// b's faces win only when clearly better, so a steady pair keeps one reference.
				if (k < 6 && overlap < bestFace - (k < 3 ? 0 : 1e-4))
				{
					bestFace = overlap;
					face = k;
				}
				else if (k >= 6 && overlap < bestEdge)
				{
					bestEdge = overlap;
					edge = k - 6;
					edgeAxis = axis;
				}
			}
			if (edge >= 0 && bestEdge < bestFace * 0.95 - 0.01)
			{
				return this.EdgeContact(a, b, edge / 3, edge % 3, edgeAxis.Dot(t) < 0 ? -edgeAxis : edgeAxis, bestEdge, data);
			}
			return face < 3 ? this.FaceContacts(a, b, face, t, false, data) : this.FaceContacts(b, a, face - 3, -t, true, data);
		}

		/// <summary>
		/// Clips the incident box's face most facing the reference face against that face's sides
		/// and adds the points below it. t runs from the reference centre to the incident centre;
		/// swapped says the reference box is the pair's second box.
		/// </summary>
		private int FaceContacts(CollisionBox reference, CollisionBox incident, int axisIndex, Vec t, bool swapped, CollisionData data)
		{
			Vec n = reference.Axis(axisIndex);
			if (n.Dot(t) < 0)
			{
				n = -n;
			}
			// The incident face: the one whose normal is most against n.
			int face = 0;
			double most = -1;
			for (int i = 0; i < 3; i++)
			{
				double d = Math.Abs(incident.Axis(i).Dot(n));
				if (d > most)
				{
					most = d;
					face = i;
				}
			}
			Vec faceNormal = incident.Axis(face).Dot(n) > 0 ? -incident.Axis(face) : incident.Axis(face);
			Vec faceCentre = incident.WorldCentre + faceNormal * incident.Half(face);
			Vec u = incident.Axis((face + 1) % 3) * incident.Half((face + 1) % 3);
			Vec v = incident.Axis((face + 2) % 3) * incident.Half((face + 2) % 3);
			this._polygon[0] = faceCentre + u + v;
			this._polygon[1] = faceCentre - u + v;
			this._polygon[2] = faceCentre - u - v;
			this._polygon[3] = faceCentre + u - v;
			int count = 4;

			// Clip against the reference face's four side planes.
			for (int s = 1; s <= 2 && count > 0; s++)
			{
				int side = (axisIndex + s) % 3;
				Vec sideAxis = reference.Axis(side);
				double limit = reference.Half(side);
				count = this.Clip(sideAxis, sideAxis.Dot(reference.WorldCentre) + limit, count);
				count = this.Clip(-sideAxis, -sideAxis.Dot(reference.WorldCentre) + limit, count);
			}

			double faceLevel = reference.WorldCentre.Dot(n) + reference.Half(axisIndex);
			// Keep the points below the reference face (and within tolerance of it).
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				if (this._polygon[i].Dot(n) - faceLevel < data.Tolerance)
				{
					this._polygon[kept++] = this._polygon[i];
				}
			}
			kept = this.Reduce(kept, n);
			// Contacts push the pair's first body away from its second.
			RigidBody first = swapped ? incident.Body : reference.Body;
			RigidBody second = swapped ? reference.Body : incident.Body;
			for (int i = 0; i < kept; i++)
			{
				double separation = this._polygon[i].Dot(n) - faceLevel;
				data.Add(first, second, this._polygon[i] - n * (separation * 0.5), swapped ? n : -n, -separation);
			}
			return kept;
		}

		/// <summary>
		/// Cuts the points in _polygon down to at most four that span the contact patch: the
		/// deepest along -n, the one farthest from it, and the farthest to either side of that line.
		/// </summary>
		private int Reduce(int count, Vec n)
		{
			if (count <= 4)
			{
				return count;
			}
			int a = 0, b = 0, c = 0, d2 = 0;
			for (int i = 1; i < count; i++)
			{
				if (this._polygon[i].Dot(n) < this._polygon[a].Dot(n))
				{
					a = i;
				}
			}
			double far = -1, most = 0, least = 0;
			for (int i = 0; i < count; i++)
			{
				double d = (this._polygon[i] - this._polygon[a]).LengthSquared;
				if (d > far)
				{
					far = d;
					b = i;
				}
			}
			Vec line = this._polygon[b] - this._polygon[a];
			c = d2 = a;
			for (int i = 0; i < count; i++)
			{
				double side = line.Cross(this._polygon[i] - this._polygon[a]).Dot(n);
				if (side > most)
				{
					most = side;
					c = i;
				}
				if (side < least)
				{
					least = side;
					d2 = i;
				}
			}
			Vec pb = this._polygon[b], pc = this._polygon[c], pd = this._polygon[d2];
			this._polygon[0] = this._polygon[a];
			this._polygon[1] = pb;
			this._polygon[2] = c != a ? pc : pd;
			this._polygon[3] = pd;
			return c != a && d2 != a ? 4 : 3;
		}

		/// <summary>Keeps the part of the polygon with p·planeNormal <= planeOffset (in _polygon).</summary>
		private int Clip(Vec planeNormal, double planeOffset, int count)
		{
			int result = 0;
			for (int i = 0; i < count; i++)
			{
				Vec p = this._polygon[i], q = this._polygon[(i + 1) % count];
				double dp = p.Dot(planeNormal) - planeOffset, dq = q.Dot(planeNormal) - planeOffset;
				if (dp <= 0)
				{
					this._clipped[result++] = p;
				}
				if ((dp < 0 && dq > 0) || (dp > 0 && dq < 0))
				{
					this._clipped[result++] = p + (q - p) * (dp / (dp - dq));
				}
			}
			Array.Copy(this._clipped, this._polygon, result);
			return result;
		}

		/// <summary>One contact between a's edge along axis i and b's along j; n runs from a to b.</summary>
		private int EdgeContact(CollisionBox a, CollisionBox b, int i, int j, Vec n, double overlap, CollisionData data)
		{
			Vec pa = a.WorldCentre, pb = b.WorldCentre;
			for (int k = 0; k < 3; k++)
			{
				if (k != i)
				{
					pa = pa + a.Axis(k) * (a.Axis(k).Dot(n) > 0 ? a.Half(k) : -a.Half(k));
				}
				if (k != j)
				{
					pb = pb + b.Axis(k) * (b.Axis(k).Dot(n) < 0 ? b.Half(k) : -b.Half(k));
				}
			}
			// Nearest points of the two edge lines, kept on the edges.
			Vec da = a.Axis(i), db = b.Axis(j), r = pa - pb;
			double dot = da.Dot(db), denominator = 1 - dot * dot;
			double sa = denominator > 1e-9 ? (dot * db.Dot(r) - da.Dot(r)) / denominator : 0;
			sa = Math.Max(-a.Half(i), Math.Min(a.Half(i), sa));
			double sb = Math.Max(-b.Half(j), Math.Min(b.Half(j), db.Dot(r) + sa * dot));
			data.Add(a.Body, b.Body, (pa + da * sa + pb + db * sb) * 0.5, -n, overlap);
			return 1;
		}
	}
}

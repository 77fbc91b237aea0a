// Stand-in for the Unity engine (not Unity): the geometry behind the colliders (an oriented box or a capsule; a sphere is a capsule of no length).
using System;

namespace UnityEngine
{
	internal struct Shape
	{
		public bool isBox;
		// Box: centre, rotation and half sizes in world space.
		public Vector3 center;
		public Quaternion rotation;
		public Vector3 half;
		// Capsule: the two ends of its core segment and its radius in world space.
		public Vector3 a;
		public Vector3 b;
		public float radius;

		public static Shape Box(Vector3 center, Quaternion rotation, Vector3 half)
		{
			Shape s = new Shape();
			s.isBox = true;
			s.center = center;
			s.rotation = rotation;
			s.half = new Vector3(Math.Abs(half.x), Math.Abs(half.y), Math.Abs(half.z));
			return s;
		}

		public static Shape Capsule(Vector3 a, Vector3 b, float radius)
		{
			Shape s = new Shape();
			s.a = a;
			s.b = b;
			s.radius = radius;
			s.center = (a + b) * 0.5f;
			return s;
		}

		public Bounds GetBounds()
		{
			if (isBox)
			{
				Bounds bounds = new Bounds(center, Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					Vector3 corner = new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z);
					bounds.Encapsulate(center + rotation * corner);
				}
				return bounds;
			}
			Vector3 r = new Vector3(radius, radius, radius);
			Bounds result = new Bounds(a, r * 2f);
			result.Encapsulate(new Bounds(b, r * 2f));
			return result;
		}

		static Vector3 At(Vector3 p0, Vector3 p1, float s)
		{
			return p0 + (p1 - p0) * s;
		}

		// The radius of a sphere about the centre that holds the whole shape.
		public float BoundingRadius()
		{
			if (isBox)
			{
				return half.magnitude;
			}
			return (b - a).magnitude * 0.5f + radius;
		}

		// Whether the sphere around the shape reaches into a box.
		public bool MayTouch(Bounds box)
		{
			Vector3 lo = box.min;
			Vector3 hi = box.max;
			Vector3 q = new Vector3(Mathf.Clamp(center.x, lo.x, hi.x), Mathf.Clamp(center.y, lo.y, hi.y), Mathf.Clamp(center.z, lo.z, hi.z));
			float r = BoundingRadius();
			return (q - center).sqrMagnitude <= r * r;
		}

		public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 d = b - a;
			float len2 = d.sqrMagnitude;
			if (len2 < 1E-12f)
			{
				return a;
			}
			float t = Mathf.Clamp01(Vector3.Dot(p - a, d) / len2);
			return a + d * t;
		}

		// Signed distance from a point (negative inside), with the nearest surface point and the outward normal there.
		public float Distance(Vector3 p, out Vector3 closest, out Vector3 normal)
		{
			if (isBox)
			{
				Quaternion inv = Quaternion.Inverse(rotation);
				Vector3 l = inv * (p - center);
				Vector3 q = new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
				Vector3 d = l - q;
				float dist = d.magnitude;
				if (dist > 1E-06f)
				{
					closest = center + rotation * q;
					normal = rotation * (d / dist);
					return dist;
				}
				// Inside: the nearest face gives the way out.
				float dx = half.x - Math.Abs(l.x);
				float dy = half.y - Math.Abs(l.y);
				float dz = half.z - Math.Abs(l.z);
				Vector3 n;
				float depth;
				if (dx <= dy && dx <= dz)
				{
					n = new Vector3(l.x >= 0f ? 1f : -1f, 0f, 0f);
					depth = dx;
				}
				else if (dy <= dz)
				{
					n = new Vector3(0f, l.y >= 0f ? 1f : -1f, 0f);
					depth = dy;
				}
				else
				{
					n = new Vector3(0f, 0f, l.z >= 0f ? 1f : -1f);
					depth = dz;
				}
				normal = rotation * n;
				closest = p + normal * depth;
				return -depth;
			}
			Vector3 c = ClosestOnSegment(a, b, p);
			Vector3 off = p - c;
			float m = off.magnitude;
			normal = m > 1E-06f ? off / m : Vector3.up;
			closest = c + normal * radius;
			return m - radius;
		}

		// Signed distance from a segment, found by a golden-section search along it (the distance is convex along a line).
		public float SegmentDistance(Vector3 p0, Vector3 p1, out Vector3 closest, out Vector3 normal)
		{
			if ((p1 - p0).sqrMagnitude < 1E-12f)
			{
				return Distance(p0, out closest, out normal);
			}
			const float G = 0.618034f;
			float lo = 0f;
			float hi = 1f;
			float x1 = hi - G * (hi - lo);
			float x2 = lo + G * (hi - lo);
			float f1 = Distance(At(p0, p1, x1), out closest, out normal);
			float f2 = Distance(At(p0, p1, x2), out closest, out normal);
			for (int i = 0; i < 40; i++)
			{
				if (f1 <= f2)
				{
					hi = x2;
					x2 = x1;
					f2 = f1;
					x1 = hi - G * (hi - lo);
					f1 = Distance(At(p0, p1, x1), out closest, out normal);
				}
				else
				{
					lo = x1;
					x1 = x2;
					f1 = f2;
					x2 = lo + G * (hi - lo);
					f2 = Distance(At(p0, p1, x2), out closest, out normal);
				}
			}
			// Check the ends too, where the search may stop just short.
			float best = (lo + hi) * 0.5f;
			float bestDist = Distance(At(p0, p1, best), out closest, out normal);
			Vector3 c;
			Vector3 n;
			float d0 = Distance(p0, out c, out n);
			if (d0 < bestDist)
			{
				bestDist = d0;
				closest = c;
				normal = n;
			}
			float d1 = Distance(p1, out c, out n);
			if (d1 < bestDist)
			{
				bestDist = d1;
				closest = c;
				normal = n;
			}
			return bestDist;
		}

		// The first entry of a ray (unit direction) into the shape within maxDistance. A ray starting inside finds nothing, as in Unity.
		public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			// Quick out: the ray passes outside the sphere around the shape.
			Vector3 toCenter = center - origin;
			float along0 = Mathf.Clamp(Vector3.Dot(toCenter, dir), 0f, maxDistance);
			float reach = BoundingRadius();
			if ((toCenter - dir * along0).sqrMagnitude > reach * reach)
			{
				return false;
			}
			if (isBox)
			{
				Quaternion inv = Quaternion.Inverse(rotation);
				Vector3 o = inv * (origin - center);
				Vector3 d = inv * dir;
				float tmin = float.NegativeInfinity;
				float tmax = float.PositiveInfinity;
				int axis = -1;
				float sign = 0f;
				for (int i = 0; i < 3; i++)
				{
					float oi = i == 0 ? o.x : (i == 1 ? o.y : o.z);
					float di = i == 0 ? d.x : (i == 1 ? d.y : d.z);
					float hi = i == 0 ? half.x : (i == 1 ? half.y : half.z);
					if (Math.Abs(di) < 1E-12f)
					{
						if (oi < -hi || oi > hi)
						{
							return false;
						}
						continue;
					}
					float t1 = (-hi - oi) / di;
					float t2 = (hi - oi) / di;
					float s = -1f;
					if (t1 > t2)
					{
						float tmp = t1;
						t1 = t2;
						t2 = tmp;
						s = 1f;
					}
					if (t1 > tmin)
					{
						tmin = t1;
						axis = i;
						sign = s;
					}
					tmax = Math.Min(tmax, t2);
				}
				// A ray starting inside (tmin below 0) finds nothing.
				if (axis < 0 || tmin > tmax || tmin < 0f || tmin > maxDistance)
				{
					return false;
				}
				distance = tmin;
				normal = rotation * new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
				return true;
			}
			// Capsule: the nearest of the two end spheres and the side of the cylinder between them.
			if ((origin - ClosestOnSegment(a, b, origin)).sqrMagnitude < radius * radius)
			{
				return false;
			}
			float best = float.PositiveInfinity;
			float t;
			if (RaySphere(origin, dir, a, out t) && t < best)
			{
				best = t;
			}
			if (RaySphere(origin, dir, b, out t) && t < best)
			{
				best = t;
			}
			Vector3 axisDir = b - a;
			float len = axisDir.magnitude;
			if (len > 1E-06f)
			{
				Vector3 u = axisDir / len;
				Vector3 m = origin - a;
				Vector3 mp = m - u * Vector3.Dot(m, u);
				Vector3 np = dir - u * Vector3.Dot(dir, u);
				float qa = Vector3.Dot(np, np);
				if (qa > 1E-12f)
				{
					float qb = 2f * Vector3.Dot(mp, np);
					float qc = Vector3.Dot(mp, mp) - radius * radius;
					float disc = qb * qb - 4f * qa * qc;
					if (disc >= 0f)
					{
						t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
						float along = Vector3.Dot(m + dir * t, u);
						if (t >= 0f && along >= 0f && along <= len && t < best)
						{
							best = t;
						}
					}
				}
			}
			if (best > maxDistance)
			{
				return false;
			}
			distance = best;
			Vector3 hitPoint = origin + dir * best;
			Vector3 off = hitPoint - ClosestOnSegment(a, b, hitPoint);
			normal = off.magnitude > 1E-06f ? off.normalized : -dir;
			return true;
		}

		bool RaySphere(Vector3 origin, Vector3 dir, Vector3 centre, out float t)
		{
			Vector3 m = origin - centre;
			float qb = Vector3.Dot(m, dir);
			float qc = Vector3.Dot(m, m) - radius * radius;
			float disc = qb * qb - qc;
			t = 0f;
			if (disc < 0f)
			{
				return false;
			}
			t = -qb - (float)Math.Sqrt(disc);
			return t >= 0f;
		}

		// The same shape moved by an offset.
		public Shape Moved(Vector3 offset)
		{
			Shape s = this;
			s.center += offset;
			s.a += offset;
			s.b += offset;
			return s;
		}

		// The point of a box shape nearest to a point.
		Vector3 ClosestInBox(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - center);
			return center + rotation * new Vector3(Mathf.Clamp(l.x, -half.x, half.x), Mathf.Clamp(l.y, -half.y, half.y), Mathf.Clamp(l.z, -half.z, half.z));
		}

		// Signed gap between this shape and another (0 or less when they meet), with the nearest point on this shape and its outward normal there.
		public float Gap(Shape other, out Vector3 point, out Vector3 normal)
		{
			if (!other.isBox)
			{
				return SegmentDistance(other.a, other.b, out point, out normal) - other.radius;
			}
			// A box: go back and forth between the nearest point of this shape and the point of the box nearest to it.
			Vector3 q = other.center;
			float d = Distance(q, out point, out normal);
			for (int i = 0; i < 32 && d > 0f; i++)
			{
				Vector3 next = other.ClosestInBox(point);
				if ((next - q).sqrMagnitude < 1E-12f)
				{
					break;
				}
				q = next;
				d = Distance(q, out point, out normal);
			}
			return d;
		}

		// Sweeps another shape along a unit direction until it meets this one, by conservative advancement.
		// Gives false for no contact within maxDistance; a start already in contact gives distance 0.
		public bool Sweep(Shape caster, Vector3 dir, float maxDistance, out float distance, out Vector3 point, out Vector3 normal)
		{
			distance = 0f;
			float t = 0f;
			for (int i = 0; i < 100; i++)
			{
				float d = Gap(caster.Moved(dir * t), out point, out normal);
				if (d < 1E-04f)
				{
					distance = t;
					return true;
				}
				t += d;
				if (t > maxDistance)
				{
					break;
				}
			}
			point = Vector3.zero;
			normal = Vector3.zero;
			return false;
		}
	}
}

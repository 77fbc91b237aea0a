// Stand-in for the Unity engine (not Unity): physics queries against the shapes of the active, enabled colliders in the scene. Nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		// Every layer but Ignore Raycast (layer 2).
		const int DefaultRaycastLayers = ~(1 << 2);
		const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		// Pairs of colliders (by instance id) that don't collide; CharacterController.Move and the trigger pass look at them.
		static readonly HashSet<long> _ignoredPairs = new HashSet<long>();

		internal static long PairKey(Collider collider1, Collider collider2)
		{
			return ((long)collider1._instanceID << 32) | (uint)collider2._instanceID;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
			{
				_ignoredPairs.Add(PairKey(collider1, collider2));
				_ignoredPairs.Add(PairKey(collider2, collider1));
			}
			else
			{
				_ignoredPairs.Remove(PairKey(collider1, collider2));
				_ignoredPairs.Remove(PairKey(collider2, collider1));
			}
		}

		internal static bool IsIgnored(Collider collider1, Collider collider2)
		{
			return _ignoredPairs.Contains(PairKey(collider1, collider2));
		}

		// The layer collision matrix: every layer collides with every other.
		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return false;
		}

		// The colliders a query can see: enabled, on an active object, on a layer in the mask, and not a trigger when triggers are ignored.
		internal static List<Collider> QueryColliders(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c == null || !c.enabled || !c.gameObject.activeInHierarchy)
				{
					continue;
				}
				if ((layerMask & (1 << c.gameObject.layer)) == 0)
				{
					continue;
				}
				if (c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)
				{
					continue;
				}
				result.Add(c);
			}
			return result;
		}

		static RaycastHit MakeHit(Collider c, Vector3 point, Vector3 normal, float distance)
		{
			RaycastHit hit = new RaycastHit();
			hit.collider = c;
			hit.point = point;
			hit.normal = normal;
			hit.distance = distance;
			return hit;
		}

		// Every collider the ray enters within maxDistance, one hit each, in no particular order.
		static List<RaycastHit> RayHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
			{
				return hits;
			}
			foreach (Collider c in QueryColliders(layerMask, queryTriggerInteraction))
			{
				float distance;
				Vector3 normal;
				if (c.GetShape().Raycast(origin, dir, maxDistance, out distance, out normal))
				{
					hits.Add(MakeHit(c, origin + dir * distance, normal, distance));
				}
			}
			return hits;
		}

		internal static bool Nearest(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit h in hits)
			{
				if (!found || h.distance < hitInfo.distance)
				{
					hitInfo = h;
					found = true;
				}
			}
			return found;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit hitInfo;
			return Linecast(start, end, out hitInfo, layerMask, queryTriggerInteraction);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 d = end - start;
			return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
		}

		// Sweeps a shape past the given colliders. Colliders it overlaps at the start give a hit at distance 0 with point zero, as in Unity.
		internal static List<RaycastHit> SweepHits(Shape caster, Vector3 direction, float maxDistance, List<Collider> colliders)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero)
			{
				return hits;
			}
			bool limited = !float.IsInfinity(maxDistance);
			Bounds swept = caster.GetBounds();
			if (limited)
			{
				swept.Encapsulate(caster.Moved(dir * maxDistance).GetBounds());
			}
			foreach (Collider c in colliders)
			{
				Shape shape = c.GetShape();
				if (limited && !shape.MayTouch(swept))
				{
					continue;
				}
				float distance;
				Vector3 point;
				Vector3 normal;
				if (shape.Sweep(caster, dir, maxDistance, out distance, out point, out normal))
				{
					if (distance == 0f)
					{
						hits.Add(MakeHit(c, Vector3.zero, -dir, 0f));
					}
					else
					{
						hits.Add(MakeHit(c, point, normal, distance));
					}
				}
			}
			return hits;
		}

		// The nearest of the hits that are not overlaps at the start.
		internal static bool NearestAhead(List<RaycastHit> hits, out RaycastHit hitInfo)
		{
			hits.RemoveAll(h => h.distance == 0f);
			return Nearest(hits, out hitInfo);
		}

		// The nearest collider the sphere runs into; colliders it overlaps at the start are not reported, as in Unity.
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return NearestAhead(SweepHits(Shape.Capsule(origin, origin, radius), direction, maxDistance, QueryColliders(layerMask, queryTriggerInteraction)), out hitInfo);
		}

		public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SweepHits(Shape.Capsule(point1, point2, radius), direction, maxDistance, QueryColliders(layerMask, queryTriggerInteraction)).ToArray();
		}

		// Every collider touching or inside the sphere.
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> result = new List<Collider>();
			foreach (Collider c in QueryColliders(layerMask, queryTriggerInteraction))
			{
				Vector3 closest;
				Vector3 normal;
				if (c.GetShape().Distance(position, out closest, out normal) <= radius)
				{
					result.Add(c);
				}
			}
			return result.ToArray();
		}
	}
}

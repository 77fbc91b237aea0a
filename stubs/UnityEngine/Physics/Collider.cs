// Stand-in for the Unity engine (not Unity): colliders, the shapes that the physics queries see.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		// The rigidbody on this object or the nearest parent that has one.
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.GetComponent<Rigidbody>();
					if (body != null)
					{
						return body;
					}
				}
				return null;
			}
		}

		// The world-space box around the shape.
		public Bounds bounds
		{
			get { return GetShape().GetBounds(); }
		}

		internal virtual Shape GetShape()
		{
			return Shape.Box(transform.position, transform.rotation, Vector3.zero);
		}

		// Half of the scale's size along each axis, without its sign.
		internal Vector3 AbsScale()
		{
			Vector3 s = transform.lossyScale;
			return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
		}

		// A capsule along one local axis (0 = x, 1 = y, 2 = z), scaled as Unity scales capsules.
		internal Shape CapsuleShape(Vector3 localCenter, float localRadius, float localHeight, int axis)
		{
			Vector3 s = AbsScale();
			float along = axis == 0 ? s.x : (axis == 1 ? s.y : s.z);
			float across = axis == 0 ? Math.Max(s.y, s.z) : (axis == 1 ? Math.Max(s.x, s.z) : Math.Max(s.x, s.y));
			float r = localRadius * across;
			float halfCore = Math.Max(0f, localHeight * along * 0.5f - r);
			Vector3 localAxis = axis == 0 ? Vector3.right : (axis == 1 ? Vector3.up : Vector3.forward);
			Vector3 c = transform.TransformPoint(localCenter);
			Vector3 d = transform.rotation * localAxis * halfCore;
			return Shape.Capsule(c - d, c + d, r);
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		internal override Shape GetShape()
		{
			Vector3 s = AbsScale();
			return Shape.Box(transform.TransformPoint(center), transform.rotation, new Vector3(size.x * s.x, size.y * s.y, size.z * s.z) * 0.5f);
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal override Shape GetShape()
		{
			Vector3 s = AbsScale();
			Vector3 c = transform.TransformPoint(center);
			return Shape.Capsule(c, c, radius * Math.Max(s.x, Math.Max(s.y, s.z)));
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		// 0 = x, 1 = y, 2 = z.
		public int direction = 1;

		internal override Shape GetShape()
		{
			return CapsuleShape(center, radius, height, direction);
		}
	}

	// The placeholder meshes have no vertices, so a mesh collider is a point at its position: overlaps can find it, rays and casts hardly ever.
	public class MeshCollider : Collider
	{
		public bool convex;
		public Mesh sharedMesh;
	}
}

// Stand-in for the Unity engine (not Unity): the character controller, an upright capsule that moves by sliding along the colliders in its way.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class CharacterController : Collider
	{
		public float height = 2f;
		public float radius = 0.5f;
		public Vector3 center;
		// The gap kept between the capsule and what it touches.
		public float skinWidth = 0.08f;
		// Kept only: the capsule slides up slopes but doesn't climb steps.
		public float stepOffset = 0.3f;
		// Whether other controllers run into this one.
		public bool detectCollisions = true;

		// Always upright, whatever the transform's rotation.
		internal override Shape GetShape()
		{
			Vector3 s = AbsScale();
			float r = radius * Math.Max(s.x, s.z);
			float halfCore = Math.Max(0f, height * s.y * 0.5f - r);
			Vector3 c = transform.TransformPoint(center);
			return Shape.Capsule(c - Vector3.up * halfCore, c + Vector3.up * halfCore, r);
		}

		// Whether this controller's moves run into the collider.
		bool Blocks(Collider c)
		{
			if (c == this || !c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy)
			{
				return false;
			}
			// The character's own parts (limbs, hit boxes) don't block it.
			if (c.transform.IsChildOf(transform))
			{
				return false;
			}
			if (Physics.IsIgnored(this, c) || Physics.GetIgnoreLayerCollision(gameObject.layer, c.gameObject.layer))
			{
				return false;
			}
			CharacterController other = c as CharacterController;
			if (other != null && !other.detectCollisions)
			{
				return false;
			}
			Rigidbody body = c.attachedRigidbody;
			return body == null || body.detectCollisions;
		}

		// Moves by the motion, sliding along what is in the way, and tells which sides touched something.
		// Each collider run into is reported to OnControllerColliderHit on this object.
		public CollisionFlags Move(Vector3 motion)
		{
			CollisionFlags flags = CollisionFlags.None;
			if (!enabled || !gameObject.activeInHierarchy)
			{
				return flags;
			}
			Shape me = GetShape();
			float castRadius = me.radius + skinWidth;
			Bounds swept = Shape.Capsule(me.a, me.b, castRadius).GetBounds();
			swept.Encapsulate(Shape.Capsule(me.a + motion, me.b + motion, castRadius).GetBounds());
			List<Collider> candidates = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (c != null && Blocks(c) && c.GetShape().MayTouch(swept))
				{
					candidates.Add(c);
				}
			}
			List<ControllerColliderHit> reports = new List<ControllerColliderHit>();
			Vector3 moved = Vector3.zero;
			Vector3 remaining = motion;
			for (int step = 0; step < 4; step++)
			{
				float length = remaining.magnitude;
				if (length < 1E-06f)
				{
					break;
				}
				Vector3 dir = remaining / length;
				Collider hitCollider = null;
				float hitDistance = length;
				Vector3 hitPoint = Vector3.zero;
				Vector3 hitNormal = Vector3.zero;
				foreach (Collider c in candidates)
				{
					float distance;
					Vector3 point;
					Vector3 normal;
					if (!c.GetShape().Sweep(Shape.Capsule(me.a + moved, me.b + moved, castRadius), dir, length, out distance, out point, out normal))
					{
						continue;
					}
					// Touching at the start while moving away or along the surface doesn't stop the move.
					if (distance == 0f && Vector3.Dot(normal, dir) > -1E-03f)
					{
						continue;
					}
					if (hitCollider == null || distance < hitDistance)
					{
						hitCollider = c;
						hitDistance = distance;
						hitPoint = point;
						hitNormal = normal;
					}
				}
				if (hitCollider == null)
				{
					moved += remaining;
					break;
				}
				moved += dir * hitDistance;
				remaining -= dir * hitDistance;
				// Which part of the capsule touched: the lower cap, the upper cap or the side.
				float low = Math.Min(me.a.y, me.b.y) + moved.y;
				float high = Math.Max(me.a.y, me.b.y) + moved.y;
				CollisionFlags side = CollisionFlags.Sides;
				if (hitPoint.y < low - 1E-04f)
				{
					side = CollisionFlags.Below;
					remaining.y = Math.Max(remaining.y, 0f);
				}
				else if (hitPoint.y > high + 1E-04f)
				{
					side = CollisionFlags.Above;
					remaining.y = Math.Min(remaining.y, 0f);
				}
				flags |= side;
				remaining -= hitNormal * Math.Min(0f, Vector3.Dot(remaining, hitNormal));
				ControllerColliderHit report = new ControllerColliderHit();
				report.collider = hitCollider;
				reports.Add(report);
			}
			transform.position += moved;
			foreach (ControllerColliderHit report in reports)
			{
				gameObject.SendMessage("OnControllerColliderHit", report, SendMessageOptions.DontRequireReceiver);
			}
			return flags;
		}
	}
}

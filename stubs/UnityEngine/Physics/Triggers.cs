// Stand-in for the Unity engine (not Unity): the trigger messages (OnTriggerEnter, OnTriggerStay, OnTriggerExit), found once per frame from the overlapping collider shapes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class Triggers
	{
		// The overlapping pairs of the last pass, by pair key.
		static Dictionary<long, Collider[]> _overlaps = new Dictionary<long, Collider[]>();

		// A collider that moves in the physics: one on a rigidbody, or a character controller.
		static bool Moves(Collider c)
		{
			return c.attachedRigidbody != null || c is CharacterController;
		}

		static bool Overlap(Collider a, Collider b)
		{
			Shape sa = a.GetShape();
			Shape sb = b.GetShape();
			if (!sa.MayTouch(sb.GetBounds()))
			{
				return false;
			}
			Vector3 point;
			Vector3 normal;
			// Gap is exact against a capsule, so a box asks about the capsule.
			float gap = sb.isBox ? sb.Gap(sa, out point, out normal) : sa.Gap(sb, out point, out normal);
			return gap < 1E-04f;
		}

		// To the collider's object and, as in Unity, to its rigidbody's object when that is another.
		static void Send(string message, Collider self, Collider other)
		{
			if (self == null)
			{
				return;
			}
			self.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != self.gameObject)
			{
				body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			}
		}

		internal static void Run()
		{
			List<Collider> colliders = Physics.QueryColliders(~0, QueryTriggerInteraction.Collide);
			Dictionary<long, Collider[]> now = new Dictionary<long, Collider[]>();
			for (int i = 0; i < colliders.Count; i++)
			{
				for (int j = i + 1; j < colliders.Count; j++)
				{
					Collider a = colliders[i];
					Collider b = colliders[j];
					if (!a.isTrigger && !b.isTrigger || !Moves(a) && !Moves(b))
					{
						continue;
					}
					// The colliders of one body don't meet each other.
					if (a.attachedRigidbody != null && a.attachedRigidbody == b.attachedRigidbody)
					{
						continue;
					}
					if (Physics.IsIgnored(a, b) || Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !Overlap(a, b))
					{
						continue;
					}
					now[a._instanceID < b._instanceID ? Physics.PairKey(a, b) : Physics.PairKey(b, a)] = new Collider[] { a, b };
				}
			}
			Dictionary<long, Collider[]> before = _overlaps;
			_overlaps = now;
			foreach (KeyValuePair<long, Collider[]> pair in now)
			{
				if (!before.ContainsKey(pair.Key))
				{
					Send("OnTriggerEnter", pair.Value[0], pair.Value[1]);
					Send("OnTriggerEnter", pair.Value[1], pair.Value[0]);
				}
				Send("OnTriggerStay", pair.Value[0], pair.Value[1]);
				Send("OnTriggerStay", pair.Value[1], pair.Value[0]);
			}
			foreach (KeyValuePair<long, Collider[]> pair in before)
			{
				if (!now.ContainsKey(pair.Key))
				{
					Send("OnTriggerExit", pair.Value[0], pair.Value[1]);
					Send("OnTriggerExit", pair.Value[1], pair.Value[0]);
				}
			}
		}

		internal static void Clear()
		{
			_overlaps.Clear();
		}
	}
}

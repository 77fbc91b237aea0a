// Stand-in for the Unity engine (not Unity): collision reports. Nothing is simulated, so only a host or a test makes them.
using System;

namespace UnityEngine
{
	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider otherCollider;
	}

	public class Collision
	{
		// The other collider, the contacts, the total impulse and the relative speed of the two bodies.
		public Collider collider;
		public ContactPoint[] contacts = new ContactPoint[0];
		public Vector3 impulse;
		public Vector3 relativeVelocity;
	}

	// What CharacterController.Move reports to OnControllerColliderHit.
	public class ControllerColliderHit
	{
		public Collider collider;

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}
}

// Stand-in for the Unity engine (not Unity): rigid bodies. They keep their state and take forces as velocity changes; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		// Unity's default fixed time step, used to turn a force over one step into a velocity change.
		const float FixedStep = 0.02f;

		public Vector3 velocity;
		public Vector3 angularVelocity;
		public float mass = 1f;
		public float drag;
		public float angularDrag = 0.05f;
		public bool isKinematic;
		public bool useGravity = true;
		public bool detectCollisions = true;
		public RigidbodyInterpolation interpolation;
		public Vector3 centerOfMass;
		public float sleepThreshold = 0.005f;

		// The body's position and rotation are its transform's.
		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		// A kinematic body takes no forces.
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
			{
				return;
			}
			switch (mode)
			{
				case ForceMode.Force:
					velocity += force * FixedStep / mass;
					break;
				case ForceMode.Acceleration:
					velocity += force * FixedStep;
					break;
				case ForceMode.Impulse:
					velocity += force / mass;
					break;
				default:
					velocity += force;
					break;
			}
		}

		// Only the change of velocity is kept; the turn the force would give about the centre of mass is not.
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
		}

		// A torque in the body's own axes, as a change of angular velocity (the body turns as if its inertia were 1).
		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic)
			{
				return;
			}
			Vector3 change = transform.rotation * torque;
			if (mode == ForceMode.Force || mode == ForceMode.Acceleration)
			{
				change *= FixedStep;
			}
			angularVelocity += change;
		}

		// Sweeps the body's colliders along the direction and gives the nearest other collider they would run into.
		// Colliders they already touch at the start are not reported, as in Unity.
		public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			List<Collider> others = Physics.QueryColliders(~0, queryTriggerInteraction);
			others.RemoveAll(c => c.attachedRigidbody == this);
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider own in GetComponentsInChildren<Collider>())
			{
				if (own.enabled && !own.isTrigger && own.attachedRigidbody == this)
				{
					hits.AddRange(Physics.SweepHits(own.GetShape(), direction, maxDistance, others));
				}
			}
			return Physics.NearestAhead(hits, out hitInfo);
		}

		// A sleeping body stops.
		public void Sleep()
		{
			velocity = Vector3.zero;
			angularVelocity = Vector3.zero;
		}

		public void WakeUp()
		{
		}
	}
}

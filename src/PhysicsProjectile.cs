/*
 * Keeps velocity on the Rigidbody when physics drives it and in a field when kinematic, and turns
 * off collisions with the owner.
 */
using UnityEngine;

public class PhysicsProjectile : WeaponProjectile {
	protected Vector3 _velocity;

	protected Rigidbody _rigidbody;

	public override void SetVelocity(Vector3 velocity) {
		// Initialize must run first, since it fetches _rigidbody.
		if (!_rigidbody.isKinematic) {
			_rigidbody.velocity = velocity;
		} else {
			_velocity = velocity;
		}
	}

	public override Vector3 GetVelocity() {
		if (_rigidbody.isKinematic) {
			return _velocity;
		}
		return _rigidbody.velocity;
	}

	public override void Initialize(FireBase fire_base) {
		base.Initialize(fire_base);

		_rigidbody = GetComponent<Rigidbody>();

		foreach (Collider collider in GetComponentsInChildren<Collider>()) {
			if (GetOwner() != null) {
				foreach (Collider ownerCollider in GetOwner().GetComponentsInChildren<Collider>()) {
					// Only pairs where both colliders are enabled at launch are ignored.
					if (collider.enabled && ownerCollider.enabled) {
						Physics.IgnoreCollision(collider, ownerCollider);
					}
				}
			}
		}
	}
}

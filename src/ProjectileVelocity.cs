/*
 * Keeps a projectile at a fixed velocity. Start turns the configured local velocity into world
 * space using the facing, and every physics step applies it again. With bounceOffWalls, a
 * collision rotates the projectile toward the reflected direction and recomputes the velocity from
 * the new facing.
 */
using UnityEngine;

public class ProjectileVelocity : CollisionAction {
	protected WeaponProjectile _projectile;
	protected Rigidbody _rigidbody;
	protected Vector3 _cachedVelocity;

	public Vector3 velocity;

	protected Vector3 _velocity;

	public bool bounceOffWalls;

	public override void Awake() {
		_projectile = GetComponent<WeaponProjectile>();
		_rigidbody = GetComponent<Rigidbody>();
		base.Awake();
	}

	// Use this for initialization
	public void Start () {
		_velocity = transform.rotation*velocity;
	}
	
	public virtual void FixedUpdate () {
		_projectile.SetVelocity(_velocity);
	}

	public override void OnCollision(Collision collision) {
		if (bounceOffWalls) {
			Vector3 direction = Vector3.Reflect(_velocity, collision.contacts[0].normal).normalized;
			_projectile.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
			// Uses the rotation just set, so speed stays at the configured magnitude.
			_velocity = transform.rotation*velocity;
		}
	}
}

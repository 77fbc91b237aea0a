/*
 * Drives a projectile along the ground on each physics step. The configured velocity is rotated by
 * the facing, flattened to horizontal at its full magnitude, and then the body is moved down to
 * the surface below. With bounceOffWalls, a collision turns the projectile to the reflected
 * direction, which the next step picks up.
 */
using UnityEngine;

public class GroundedProjectileVelocity : CollisionAction {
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

	public void Start () {
		
	}
	
	public virtual void FixedUpdate () {
		_velocity = (transform.rotation*velocity);
		_velocity.y = 0.0f;
		// Flattening keeps speed: (3,4,0) with no rotation becomes (3,0,0), then is rescaled to
		// magnitude 5, giving (5,0,0).
		_velocity = _velocity.normalized*velocity.magnitude;

		_projectile.SetVelocity(_velocity);
		_projectile.transform.rotation = Quaternion.LookRotation(_velocity);

		RaycastHit hitInfo;
		if (_rigidbody.SweepTest(Vector3.down, out hitInfo)) {
			// Places the body 0.1 above the surface found below it.
			_rigidbody.position = transform.position + Vector3.down*(hitInfo.distance-0.1f);
		}
	}

	public override void OnCollision(Collision collision) {
		if (bounceOffWalls) {
			Vector3 direction = Vector3.Reflect(_velocity, collision.contacts[0].normal).normalized;
			_projectile.transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
			_velocity = (transform.rotation*velocity);
		}
	}
}

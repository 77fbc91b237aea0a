/*
 * Makes a projectile hop toward the nearest visible character each time it hits something that is
 * not a character. Start caches the owner from OwnableRigidbody so the bounce never aims at it.
 * OnCollision starts from a flattened, randomly yawed forward direction. It replaces that with the
 * direction to the closest living, non-owner character within detectRadius that has no
 * sightLayerMask obstruction in between, then yaws it again and relaunches the body.
 */
using UnityEngine;

public class BounceTowardsTargetOnHit : CollisionAction {
    public float upVelocity = 5.0f;
    public float forwardVelocity = 5.0f;
    public float detectRadius = 10.0f;
    public float directionRandomization = 0.0f;

    protected ArmedEntity _owner;

    public void Start() {
        OwnableRigidbody orb = GetComponent<OwnableRigidbody>();
        if (orb != null) {
            _owner = orb.GetOwner();
        }
    }

    public override void OnCollision(Collision collision) {
        if (BaseCharacter.GetCharacterFromCollider(collision.collider) == null) {
            // Distances are compared squared, so the search starts at detectRadius² and needs no
            // square roots.
            float closest_distance = detectRadius * detectRadius;
            Vector3 new_dir = transform.rotation * Quaternion.Euler(0, Random.Range(-directionRandomization, directionRandomization), 0) * Vector3.forward;
            new_dir.y = 0; new_dir.Normalize();
            foreach (Collider collider in Physics.OverlapSphere(transform.position, detectRadius, Globals.GetInstance().soundLayerMask)) {
                BaseCharacter character = collider.GetComponent<BaseCharacter>();
                if (character != null) {
                    if (!character.IsAlive()) {
                        continue;
                    }
                    if (character == _owner) {
                        continue;
                    }
                    float dist = (character.transform.position - transform.position).sqrMagnitude;
                    if (dist < closest_distance) {
                        if (!Physics.Linecast(transform.position, character.transform.position, Globals.GetInstance().sightLayerMask)) {
                            closest_distance = dist;
                            new_dir = (collider.transform.position - transform.position).normalized;
                        }
                    }
                }
            }
            new_dir = Quaternion.Euler(0, Random.Range(-directionRandomization, directionRandomization), 0) * new_dir;
            new_dir.Normalize();
            Rigidbody rb = GetComponent<Rigidbody>();
            // upVelocity pushes away from the hit surface along its normal and forwardVelocity
            // pushes along the chosen direction, with defaults of 5 each.
            Vector3 new_vel = collision.contacts[0].normal * upVelocity + new_dir * forwardVelocity;
            rb.velocity = new_vel;
        }
    }
}

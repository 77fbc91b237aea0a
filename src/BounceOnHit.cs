/*
 * When this body hits a character, its velocity is set along the first contact normal at the
 * impulse magnitude times dampen; an impulse of 10 with dampen 0.5 gives a speed of 5.
 */
using UnityEngine;

public class BounceOnHit : CollisionAction {
    public float dampen = 0.5f;

    public override void OnCollision(Collision collision) {
        if (BaseCharacter.GetCharacterFromCollider(collision.collider) != null) {
            Rigidbody rb = GetComponent<Rigidbody>();
            rb.velocity = collision.contacts[0].normal * collision.impulse.magnitude * dampen;
        }
    }
}

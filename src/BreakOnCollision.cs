/*
 * Sends Die after the given number of collisions and then disables itself; with collisions at 3,
 * the third hit breaks the object.
 */
using UnityEngine;

public class BreakOnCollision : CollisionAction {
    public int collisions = 1;
    public bool destroyOnDamage;

    public override void OnCollision(Collision collision) {
        collisions--;
        if (collisions <= 0) {
            gameObject.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
            enabled = false;
        }
    }
}

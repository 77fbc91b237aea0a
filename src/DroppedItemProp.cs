/*
 * Places the prop at the character's root limb on start and launches it toward the player, tilted
 * upward and spinning.
 */
using UnityEngine;

public class DroppedItemProp : MonoBehaviour
{
    public BaseCharacter character;
    public float speed = 1f;

	// Use this for initialization
	void Start ()
    {
        Rigidbody rb = GetComponent<Rigidbody>();
        transform.position = character.characterModel.rootLimb.transform.position;

        Vector3 vector = (Globals.GetInstance().GetPlayer().transform.position - character.transform.position).normalized;
        // Overwriting y tilts the throw upward; renormalizing below keeps the launch speed equal
        // to speed.
        vector.y = 0.25f;

        vector = vector.normalized * speed;
        rb.velocity = vector;
        rb.angularVelocity = new Vector3(0, 40, 0);
	}
}

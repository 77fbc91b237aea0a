/*
 * On collision, gives the struck character a condition and credits the character that owns this
 * rigidbody, if there is one.
 */
using UnityEngine;

public class AddConditionOnCollision : CollisionAction
{
    public Condition addedCondition;

    public override void OnCollision(Collision collision)
    {
        OwnableRigidbody owner_ableRigidbody = GetComponent<OwnableRigidbody>();
        BaseCharacter owner  = null;
        if (owner_ableRigidbody != null)
        {
            // The owner stays null when there is no OwnableRigidbody or its owner is not a
            // BaseCharacter.
            owner = owner_ableRigidbody.GetOwner() as BaseCharacter;
        }

        BaseCharacter hit_character = BaseCharacter.GetCharacterFromCollider(collision.collider);
        hit_character.AddCondition(addedCondition, owner);
    }
}

/*
 * A minimal damageable object with an integer health pool that sends Die when health runs out.
 */
using UnityEngine;

public class AttackableEntity : BaseAttackableEntity
{
    public int health = 1;

    public override int ModifyHealth(float amount, ArmedEntity source, ContextTagQuery tags, ContextTagQuery damage_tags, CharacterLimb limb, System.Nullable<Vector3> hit_point, WeaponClass damage_weapon_class, IKillSource kill_source, VariableDefinitions vars = null)
    {
        // Once health is at or below zero, later changes are ignored but the amount is still
        // returned, so Die is sent only once.
        if (health <= 0)
        {
            return (int)amount; 
        }

        // Only negative amounts are applied; positive amounts never raise health.
        if (amount < 0)
        {
            if (GetComponent<EntityAttackerTracker>() != null)
            {
                GetComponent<EntityAttackerTracker>().SetAttacker(source as BaseCharacter);
            }

            // For example, amount -2.5 floors to -3, so health 5 becomes 2.
            health -= Mathf.Abs(Mathf.FloorToInt(amount));

            if (health <= 0)
            {
                gameObject.SendMessage("Die", SendMessageOptions.DontRequireReceiver);
            }
        }
        return (int)amount;
    }
}

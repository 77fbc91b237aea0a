/*
 * Damage reaches the base AttackableEntity only when the damage tags pass HasContextTag against
 * requiredTags; any other damage is ignored and returns 0.
 */
using UnityEngine;

public class BreakOnShot : AttackableEntity {
    public string requiredTags = string.Empty;

    public override int ModifyHealth(float amount, ArmedEntity source, ContextTagQuery tags, ContextTagQuery damage_tags, CharacterLimb limb, Vector3? hit_point, WeaponClass damage_weapon_class, IKillSource kill_source, VariableDefinitions vars) {
        // requiredTags is split on commas at every hit, so "fire,explosive" becomes two tags.
        if (damage_tags.HasContextTag(requiredTags.Split(','))) {
            return base.ModifyHealth(amount, source, tags, damage_tags, limb, hit_point, damage_weapon_class, kill_source, vars);
        }
        return 0;
    }
}

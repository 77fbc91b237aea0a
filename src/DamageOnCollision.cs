/*
 * Turns a physical collision into a weapon hit. It builds a WeaponHit from the first contact,
 * works out who owns the hit, chooses a damage effect and passes everything to Weapon.ProcessHit,
 * then plays a random hit sound at the contact point. The owner comes from the OwnableRigidbody
 * first and falls back to the projectile's FireBase. With no owner, this component is the kill
 * source and is named by the GameRigidbody's bodyName or by the object name. If ProcessHit returns
 * an entity and breakAfterDamage is set, the object is sent Die.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageOnCollision : CollisionAction, IKillSource
{
    public BaseDamageEffect damageEffect;
    public List<AudioClip> hitSounds;
    public bool ignoreMaterialImpact = false;
    public bool breakAfterDamage = true;

    public override void OnCollision(Collision collision)
    {
        OwnableRigidbody ownable_body = GetComponent<OwnableRigidbody>();
        ArmedEntity owner = null;
        WeaponProjectile projectile = GetComponent<WeaponProjectile>();

        WeaponHit weapon_hit = new WeaponHit();
        // GameRigidbody.HandleCollision only calls its actions for collisions with contacts, so
        // index 0 exists on that path.
        ContactPoint contact = collision.contacts[0];
        weapon_hit.collider = contact.otherCollider;
        weapon_hit.normal = contact.normal;
        weapon_hit.point = contact.point;

        FireBase fire_base = null;
        if (ownable_body != null)
        {
            owner = ownable_body.GetOwner();
        }

        if (projectile != null && projectile.GetFireBase() != null)
        {
            fire_base = projectile.GetFireBase();
            if (owner == null)
            {
                owner = fire_base.GetOwner();
            }
        }

        IKillSource kill_source = this;
        if (owner != null)
        {
            kill_source = owner as IKillSource;
        }

        BaseDamageEffect effect = damageEffect;
        // A damageEffect assigned in the inspector wins; otherwise one on this same object is
        // used.
        if (effect == null)
        {
            effect = GetComponent<BaseDamageEffect>();
        }

        BaseAttackableEntity _took_damage_from = null;
        _took_damage_from = Weapon.ProcessHit(fire_base, effect.weaponClass, effect.damageExpression, effect.forceExpression, collision.impulse, weapon_hit, owner, effect.contextTags, effect.addedConditionEffects, kill_source, effect.attributeEffects, ignoreMaterialImpact);
        
        GameSound thud = GameSound.PlaySound(hitSounds.GetRandom<AudioClip>());
        if (thud != null)
        {
            thud.RandomizePitch(0.3f);
            thud.transform.position = weapon_hit.point;
        }

        // Die is sent only when ProcessHit reported an entity that took the hit, so glancing off
        // scenery leaves the object intact.
        if (breakAfterDamage && _took_damage_from != null)
        {
            SendMessage("Die");
        }
    }

    public virtual string GetKillName(IKillSource victim, bool possessive, bool victim_first)
    {
        GameRigidbody body = GetComponent<GameRigidbody>();

        if (body != null)
        {
            return body.bodyName;
        }
        
        return gameObject.name;
    }
}

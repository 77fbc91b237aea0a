/*
 * Turns a dying object into a single explosion, crediting the owner of its OwnableRigidbody and,
 * for a projectile with a fire base, using that fire base as the kill source.
 */
using UnityEngine;
using System.Collections.Generic;

public class ExplodeOnDie : BaseDamageEffect
{
	public ExplosionClass explosionClass;

	public string radiusExpression = "0";

	public bool affectOwner = true;
	protected bool _triggered;

	public void Die()
	{
		// Setting _triggered and disabling the component make any later Die call do nothing.
		if (!_triggered)
		{
			_triggered = true;
			this.enabled = false;

			OwnableRigidbody ownable = GetComponent<OwnableRigidbody>();
			ArmedEntity source = null;
			if (ownable != null)
				source = ownable.GetOwner();

			WeaponProjectile projectile = GetComponent<WeaponProjectile>();

			FireBase fire_base = null;
			IKillSource kill_source = source;
			if (projectile != null && projectile.GetFireBase() != null)
			{
				fire_base = projectile.GetFireBase();
				kill_source = fire_base;
			}

			List<BuffAttribute> buffs = null;
			// Fire-base buffs are copied only for a projectile that has a fire base but no weapon;
			// otherwise buffs stays null.
			if (projectile != null && projectile.GetWeapon() == null && projectile.GetFireBase() != null)
			{
				buffs = new List<BuffAttribute>();
				buffs.AddRange(projectile.GetFireBase().attributeEffects);
			}

			Explosive.CreateExplosion(explosionClass, fire_base, transform.position, damageExpression, radiusExpression, forceExpression, source, contextTags, addedConditionEffects, affectOwner, kill_source, buffs);
		}
	}
}

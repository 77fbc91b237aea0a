/*
 * Sets off an explosion at a named limb of the action's owner, or at the owner itself when no limb
 * with that name is found, then completes in the same call. Damage, radius and force stay as
 * expression strings and are passed on unevaluated, together with the owner, tags and condition
 * effects.
 */
using UnityEngine;
using System.Collections.Generic;

public class SA_Explode : SpecialAttackAction
{
	public ExplosionClass explosionClass;
	public string contextTags = "explosion";
	public string originLimb;
	public string damageExpression = "0";
	public string radiusExpression = "0";
	public string forceExpression = "0";
	public List<ConditionEffect> addedConditionEffects;
	public bool affectOwner = true;
	public bool ignoreFriends;

	
	public override void Activate()
	{
		GameObject origin = null;

		origin = this._context.GetOwner().GetCharacterLimb(this.originLimb);
		// A missing or empty limb name ends up here, so the explosion always has a position.
		if (origin == null)
			origin = this._context.GetOwner().gameObject;
		
		Explosive.CreateExplosion(explosionClass, null, origin.transform.position, damageExpression, radiusExpression, forceExpression, _context.GetOwner(), contextTags, addedConditionEffects, affectOwner, null, null, ignoreFriends);
		Complete();
	}
}

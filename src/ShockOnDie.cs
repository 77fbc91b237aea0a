using UnityEngine;

/// <summary>
/// On death, releases an electrical shock at this object's position, at most once, and then
/// disables itself. The owner used for the shock is the last attacker tracked on the object, or
/// failing that the owner of its ownable rigidbody. That owner's tags form the query used to
/// evaluate the radius expression and the inherited damage expression.
/// </summary>
public class ShockOnDie : BaseDamageEffect
{
	public string radiusExpression = "0";

	protected bool _triggered = false;

	public void Die()
	{
		if (!_triggered)
		{
			_triggered = true;
			OwnableRigidbody ownable_rigidbody = GetComponent<OwnableRigidbody>();
			ArmedEntity owner = null;
			// A tracked attacker takes precedence, and the rigidbody owner is used only when no
			// attacker was found.
			if (GetComponent<EntityAttackerTracker>() != null)
				owner = GetComponent<EntityAttackerTracker>().GetAttacker();
			if (ownable_rigidbody != null && owner == null)
				owner = ownable_rigidbody.GetOwner();

			WeaponProjectile projectile = GetComponent<WeaponProjectile>();
			FireBase firebase = null;
			IKillSource kill_source = owner;
			if (projectile != null && projectile.GetFireBase() != null)
			{
				firebase = projectile.GetFireBase();
				kill_source = firebase;
			}

			ContextTagQuery spell_tag_query = new ContextTagQuery();
			// With no owner, the expressions are evaluated against an empty tag query and a null
			// owner.
			if (owner != null)
			{
				spell_tag_query.Add(owner.GetTags());
			}

			// The owner is passed through an as-cast, so an owner that is not a BaseCharacter
			// arrives as null.
			ElectricalShock.CreateShock(transform.position, new Expression(this.radiusExpression).Evaluate(owner, spell_tag_query), new Expression(this.damageExpression).Evaluate(owner, spell_tag_query), weaponClass, owner as BaseCharacter, string.Empty);

			this.enabled = false;
		}
	}
}

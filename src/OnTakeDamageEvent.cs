/*
 * Reacts to damage the owner takes, and also to heals when handleHeals is set, once the attacker
 * and damage tag filters pass. It exposes the amount as a named variable and runs the actions on
 * the attacker or on the owner.
 */
using System;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class OnTakeDamageEvent : ConditionEvent
{
	public bool affectSelf;
	public bool handleHeals;
	public bool affectAttacker = true;
	public string requiredAttackerTags = string.Empty;
	public string requiredDamageTags = string.Empty;
	public string damageAmountVariable = string.Empty;

	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onTakeDamage += this.OnTakeDamage;
		// handleHeals is read again in Unregister, so changing it while registered leaves the two
		// subscriptions unbalanced.
		if (handleHeals)
			_context.GetCharacter().onHealDamage += this.OnTakeDamage;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onTakeDamage -= this.OnTakeDamage;
		if (handleHeals)
			_context.GetCharacter().onHealDamage -= this.OnTakeDamage;
	}
	
	public void OnTakeDamage(ArmedEntity attacker, int amount, ContextTagQuery attacker_tags, ContextTagQuery damage_tags)
	{
		if (!attacker_tags.HasContextTag(requiredAttackerTags.Split(',')))
			return;

		if (!damage_tags.HasContextTag(requiredDamageTags.Split(',')))
			return;

		// Self-inflicted damage is skipped unless affectSelf is set.
		if (attacker == _context.GetCharacter() && !affectSelf)
			return;

		//Apply changes
		VariableDefinitions defs = new VariableDefinitions();
		if (damageAmountVariable != string.Empty)
			defs.AddVar(damageAmountVariable, amount);

		// With affectAttacker set and a non-BaseCharacter attacker, no actions run.
		if (affectAttacker)
		{
			if (attacker is BaseCharacter)
				Execute(attacker as BaseCharacter, defs);
		}
		else
		{
			Execute(_context.GetCharacter(), defs);
		}
	}
}

/*
 * Reacts to healing received by the owner when both the attacker and damage tag filters pass. It
 * can expose the amount to the actions as a named variable and run them on the healer or on the
 * owner.
 */
using System;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class OnHealDamageEvent : ConditionEvent
{
	public bool affectSelf = false;
	public bool affectAttacker = true;
	public string requiredAttackerTags = string.Empty;
	public string requiredDamageTags = string.Empty;
	public string damageAmountVariable = string.Empty;

	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onHealDamage += this.OnHeal;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onHealDamage -= this.OnHeal;
	}

	public void OnHeal(ArmedEntity attacker, int amount, ContextTagQuery attacker_tags, ContextTagQuery damage_tags)
	{
		if (!attacker_tags.HasContextTag(requiredAttackerTags.Split(',')))
			return;

		if (!damage_tags.HasContextTag(requiredDamageTags.Split(',')))
			return;

		// Self-heals are ignored unless affectSelf is set.
		if (attacker == _context.GetCharacter() && !affectSelf)
			return;

		//Apply changes
		VariableDefinitions defs = new VariableDefinitions();
		// With damageAmountVariable "heal" and an amount of 12, the actions see heal = 12.
		if (damageAmountVariable != string.Empty)
			defs.AddVar(damageAmountVariable, amount);

		// If the healer is not a BaseCharacter, nothing runs.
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

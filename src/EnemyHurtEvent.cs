/*
 * When the owner hurts another character whose tags match the comma-separated requiredTags, runs
 * the actions on the victim or, with affectVictim false, on the owner.
 */
using System;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class EnemyHurtEvent : ConditionEvent
{
	public bool affectVictim = true;
	public string requiredTags = string.Empty;
	
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onHurt += this.OnHurt;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onHurt -= this.OnHurt;
	}
	
	public void OnHurt(BaseCharacter victim, int amount, ContextTagQuery victim_tags)
	{
		if (victim_tags.HasContextTag(requiredTags.Split(',')))
		{
			if (affectVictim)
			{
				Execute(victim);
			}
			else
			{
				Execute(_context.GetCharacter());
			}
		}
	}
}

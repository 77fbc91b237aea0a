/*
 * When the owner kills a character whose tags match the comma-separated requiredTags, runs the
 * actions on that victim or, with affectVictim false, on the owner.
 */
using System;
using System.Collections;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class EnemyKilledEvent : ConditionEvent
{
	public string requiredTags = string.Empty;
	public bool affectVictim = true;
	
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onKill += this.OnKill;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onKill -= this.OnKill;
	}
	
	public void OnKill(BaseCharacter victim, ContextTagQuery victim_tags)
	{
		if (victim_tags.HasContextTag(requiredTags.Split(',')))
		{
			if (affectVictim)
				Execute(victim);
			else
				Execute(_context.GetCharacter());
		}
	}

	/// <summary>
	/// The empty override stops the base class from logging a missing Parse implementation.
	/// </summary>
	public override void Parse (Hashtable data)
	{
	}
}

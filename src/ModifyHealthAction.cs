/*
 * Condition action that changes a character's health by passing a damage expression to
 * Weapon.ProcessHit with the condition's granter as source. When isKillSource is set the action
 * itself is the kill source, so deaths report its fixed killName; otherwise the granter is. Parse
 * fills the expression, target-self flag and context tags from a hashtable.
 */
using UnityEngine;
using MoonSharp.Interpreter;

// Changes a specified character's health.
[MoonSharpUserDataAttribute]
public class ModifyHealthAction : ConditionAction, IKillSource
{
	public string expression;
	public bool targetSelf;
	public WeaponClass damageClass;
	public string contextTags;
	
	public bool isKillSource;
	public string killName;
	
	/// <summary>
	/// Returns killName whatever the victim or wording flags are.
	/// </summary>
	public string GetKillName(IKillSource victim, bool possessive, bool victim_first)
	{
		return killName;
	}
	
	public ModifyHealthAction()
	{
	}
	
	// Adjust target character's health according to the formula given.
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(targetSelf == true)
		{
			target = condition.GetCharacter();
		}

		// With no target there is no hit, but the action still reports success.
		if(target != null)
		{
			Weapon.ProcessHit(
				null,
				damageClass,
				expression,
				"0",
				Vector3.zero,
				null,	// Attacker
				condition.GetGranter(),	// Granter of condition.
				contextTags,
				null,
				isKillSource ? this : condition.GetGranter(),
				null,
				true,
				vars,
				target,
				true
				);
		}
		return true;
	}

	public override void Parse(System.Collections.Hashtable data)
	{
		if(data.ContainsKey("expression") == true)
		{
			expression = (string)data["expression"];
		}

		if(data.ContainsKey("target_self") == true)
		{
			// target_self is stored as an integer; only 1 turns it on, and any other value turns
			// it off.
			targetSelf = ((int)data["target_self"] == 1);
		}

		if(data.ContainsKey("context_tags") == true)
		{
			contextTags = (string)data["context_tags"];
		}
	}
}

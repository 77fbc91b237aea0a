/*
 * A serializable description, exposed to Lua, of a condition to apply: the Condition resolved by
 * name, its buff attribute variables, a tag filter, and whether it applies after damage. Create
 * builds one and keeps the given variables list itself, not a copy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
[System.Serializable]
public class ConditionEffect
{
	public Condition condition;
	public List<BuffAttribute> variables;
	public string requiredTags;
	public bool applyAfterDamage;

	public static ConditionEffect Create( string condition_name, List<BuffAttribute> variables, string required_tags = "", bool apply_after_damage = false ){
		ConditionEffect condition_effect = new ConditionEffect();
		condition_effect.condition = Condition.GetCondition( condition_name );
		condition_effect.variables = variables;
		condition_effect.requiredTags = required_tags;
		condition_effect.applyAfterDamage = apply_after_damage;
        return condition_effect;
	}
}

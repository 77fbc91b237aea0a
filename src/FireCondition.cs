/*
 * Fire mode that, on every shot, grants each condition in selfGrantedConditions to the firing
 * character itself, and exposes a configurable damage expression string. An owner that is not a
 * BaseCharacter receives no conditions.
 */
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class FireCondition : FireBase 
{
	public List<ConditionEffect> selfGrantedConditions;

	public string damageExpression = "0";
    public override string GetDamageExpression()
    {
        return damageExpression;
    }

	protected override void _HandleFire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "")
	{
		base._HandleFire(owner, shoot_direction, muzzle_override);

		if(owner is BaseCharacter)
		{
			foreach(ConditionEffect condition in selfGrantedConditions)
		    {
				(owner as BaseCharacter).AddConditionEffect(condition, owner as BaseCharacter);
			}
		}
	}
}

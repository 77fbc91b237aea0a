using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserDataAttribute]
public class ModifyAmmoAction : ConditionAction
{
	public string expression;
	public bool targetSelf;
	
	public ModifyAmmoAction()
	{
	}
	
	// Change ammo according to an expression string.
	// Expression is evaluated to an integer for behavior.
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(targetSelf == true)
		{
			target = condition.GetCharacter();
		}
		// The expression result is truncated to an integer. Negative values remove ammo, positive
		// values add it.
		int changeAmmo = (int)BaseEntity.EvaluateParam(
			expression, 
			condition, 
			target.GetContextTagQuery(), 
			ParamEvalMode.Normal,
			vars,
			condition.GetVariables());
		// With no equipped weapon nothing changes, yet the action still reports success.
		if(target.GetEquippedWeapon() != null)
		{
			target.GetEquippedWeapon().ModifyAmmo(changeAmmo);
		}
		return true;
	}
}

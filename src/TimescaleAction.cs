/*
 * Condition action that adds a global time scale entry under scaleTag with the given amount, or
 * removes the entry for that tag when remove is set; it always succeeds.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserDataAttribute]
public class TimescaleAction : ConditionAction {
	public bool remove;
	public string scaleTag;
	public float amount = 1;
	
	public TimescaleAction() {
	}
	
	// Should the action pass or fail.
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(remove == true)
		{
			Globals.GetInstance().RemoveTimeScale(scaleTag);
		}
		else
		{
			Globals.GetInstance().AddTimeScale(scaleTag, amount);
		}
		return true;
	}
}

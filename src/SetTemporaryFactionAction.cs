/*
 * Condition action that gives the target, or the condition's own character when targetSelf is set,
 * a temporary faction, and always succeeds.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserDataAttribute]
public class SetTemporaryFactionAction : ConditionAction {
	public bool targetSelf;
	public Faction temporaryFaction;
	
	public SetTemporaryFactionAction() {
	}
	
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(targetSelf == true)
		{
			target = condition.GetCharacter();
		}
		target.SetTemporaryFaction(temporaryFaction);
		return true;
	}
}

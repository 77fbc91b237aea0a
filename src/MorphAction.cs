/*
 * Condition action that morphs the passed target into morphTarget, carrying items over when
 * inheritItems is set, and always reports success.
 */
using UnityEngine;
using MoonSharp.Interpreter;

// Morph character into another.
[MoonSharpUserDataAttribute]
public class MorphAction : ConditionAction
{
	// Character to transform into.
	public BaseCharacter morphTarget;
	public bool inheritItems;
	
	public MorphAction()
	{
	}
	
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		target.Morph(morphTarget, inheritItems);
		return true;
	}
}

using System.Collections;
using UnityEngine;

/// <summary>
/// One step that a ConditionEvent runs, in child order, when its condition triggers. Returning
/// false from Execute stops the steps after it.
/// </summary>
[MoonSharp.Interpreter.MoonSharpUserData]
public class ConditionAction : MonoBehaviour
{
	/// <summary>
	/// The base step does nothing and lets the rest run.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public virtual bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		return true;
	}

	/// <summary>
	/// Subclasses that take data must override this. The base version only logs an error.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public virtual void Parse(Hashtable data)
	{
		Debug.LogError(this + " has no Parse implementation.");
	}
}

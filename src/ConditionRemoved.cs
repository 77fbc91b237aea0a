/*
 * Runs the actions on the owning character when onRemoved fires, which happens only through
 * Condition.Expire.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class ConditionRemoved : ConditionEvent
{
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.onRemoved += this.OnRemoved;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.onRemoved -= this.OnRemoved;
	}
	
	public void OnRemoved (Condition condition)
	{
		Execute(null, null);
	}
}

/*
 * Runs the actions once when the condition is added, but skips them while the character or the
 * game is deserializing unless executeOnDeserialization is set.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class ConditionAdded : ConditionEvent
{
    public bool executeOnDeserialization;

    public override void Register(Condition context)
	{
		base.Register(context);
		_context.onAdded += this.OnAdd;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.onAdded -= this.OnAdd;
	}
	
	public void OnAdd(Condition condition)
	{
		if (executeOnDeserialization || (!_context.GetCharacter().IsDeserializing() && !Globals.GetInstance().isDeserializing))
			Execute(null, null);
	}
}

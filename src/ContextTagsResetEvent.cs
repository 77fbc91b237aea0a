/*
 * Each time the owner's context tags are reset, runs the actions on the owner if it then carries
 * requiredTag.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class ContextTagsResetEvent : ConditionEvent
{
	public string requiredTag;
	
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onContextTagsReset += this.OnContextTagsReset;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onContextTagsReset -= this.OnContextTagsReset;
	}
	
	public void OnContextTagsReset()
	{
		if (_context.GetCharacter().HasContextTag(requiredTag))
			Execute(_context.GetCharacter());
	}
}

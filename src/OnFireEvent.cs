/*
 * Runs the actions on the owner whenever the owner raises onFire; the empty Parse suppresses the
 * base class error log.
 */
using System.Collections;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class OnFireEvent : ConditionEvent
{
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onFire += this.OnFire;
	}

	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onFire -= this.OnFire;
	}
	
	public void OnFire()
	{
		Execute(_context.GetCharacter(), null);
	}

	public override void Parse(Hashtable data)
	{
	}
}

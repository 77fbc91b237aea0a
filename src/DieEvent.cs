/*
 * Runs the actions on the owner when it dies. It also checks once at add time, so a condition
 * added to an already dead character still triggers.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
public class DieEvent : ConditionEvent
{
	public override void Register(Condition context)
	{
		base.Register(context);
		_context.GetCharacter().onDeath += this.OnDie;
		_context.onAdded += this.CheckDeathOnAdd;
	}

	/// <summary>
	/// Unsubscribes itself first, so this check runs only for the first onAdded.
	/// </summary>
	public void CheckDeathOnAdd(Condition condition)
	{
		_context.onAdded -= this.CheckDeathOnAdd;
		if (!_context.GetCharacter().IsAlive())
		{
			OnDie();
			return;
		}
	}
	
	public override void Unregister()
	{
		base.Unregister();
		_context.GetCharacter().onDeath -= this.OnDie;
		_context.onAdded -= this.CheckDeathOnAdd;
	}
	
	public void OnDie()
	{
		Execute(_context.GetCharacter(), null);
	}
}

using System.Collections.Generic;
using System.Collections;
using UnityEngine;

//Class used to implement events that alter a cond when the cond is triggered
[MoonSharp.Interpreter.MoonSharpUserData]
public class ConditionEvent : MonoBehaviour
{
	protected Condition _context;
	protected List<ConditionAction> _actions;
	
	//Sends the parameter "context" to let the class know which cond it is running the event for
	[MoonSharp.Interpreter.MoonSharpHidden]
	public virtual void Register(Condition context)
	{
		this._context = context;
		_actions = new List<ConditionAction>(GetComponentsInChildren<ConditionAction>());
	}

	[MoonSharp.Interpreter.MoonSharpHidden]
	public virtual void Unregister()
	{
	}

	/// <summary>
	/// A null target means the condition's own character. Nothing runs when there is no dungeon.
	/// </summary>
	[MoonSharp.Interpreter.MoonSharpHidden]
	public void Execute(BaseCharacter target = null, VariableDefinitions vars = null)
	{
        if (target == null)
            target = _context.GetCharacter();
		if (Globals.GetInstance().GetDungeon() == null)
			return;
		
		// Actions run in child order, and the first one that returns false stops the rest.
		foreach (ConditionAction action in _actions)
		{
			if (!action.Execute(_context, target, vars))
				return;
		}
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

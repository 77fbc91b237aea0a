/*
 * Fires its condition when a given buff is added to the context's character and the buff's level
 * then equals requiredStacks; it listens to onBuffAdded only between Register and Unregister.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class BuffAddedEvent : ConditionEvent
{
	public BaseBuff buff;
	public int requiredStacks = 1;
	
	public override void Register( Condition context )
	{
		base.Register( context );
		
		_context.GetCharacter().onBuffAdded += OnBuffAdded;
	}
	public override void Unregister()
	{
		base.Unregister();
		
		_context.GetCharacter().onBuffAdded -= OnBuffAdded;
	}
	public void OnBuffAdded( BaseBuff added_buff ){
        if( added_buff != buff ){
            return;
        }

        // The match is exact, so with requiredStacks 3 the add that reaches level 3 fires, while
        // adds reaching 4 or 5 do not.
        if( _context.GetCharacter().GetBuffLevel( buff ) == requiredStacks ){
			Execute( null, null );
        }
	}
}

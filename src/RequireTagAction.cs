using UnityEngine;
using MoonSharp.Interpreter;

// Buffs which require a character to have some set of context tags.
[MoonSharpUserDataAttribute]
public class RequireTagAction : ConditionAction
{
	public string requiredTags;
	
	public RequireTagAction()
	{
	}
	
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		target = condition.GetCharacter();  // Always run this on the buffed character.
		// The action fails unless the character has the listed tags. Tags are split on commas with
		// no trimming, so spaces become part of a tag.
		if(target.HasContextTag(requiredTags.Split(',')) == false)
		{
			return false;
		}
		return true;
	}
}

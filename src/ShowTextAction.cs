/*
 * Condition action that posts text to the HUD combat log, replacing every [TARGET] with the
 * target's name; without a dungeon nothing is shown, yet it still succeeds.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserDataAttribute]
public class ShowTextAction : ConditionAction
{
	public string text;

	public ShowTextAction()
	{
	}
	
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		string message = text.Replace("[TARGET]", target.characterName);
		if(Globals.GetInstance().GetDungeon() != null)
		{
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage(message);
		}
		return true;
	}
}

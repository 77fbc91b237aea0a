using System.Collections.Generic;
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserData]
/// Consumable items are things like health kits or drugs that buff you
/// useable through a backpack item menu
public class Consumable : BaseItem
{
	public List<ConditionEffect> conditionEffects;
	
	[MoonSharp.Interpreter.MoonSharpHidden]
	public override void OnUse (BaseCharacter user)
	{
		//Apply conds
		foreach (ConditionEffect condEffect in conditionEffects)
			user.AddConditionEffect(condEffect, user, null);
		
		//Remove one instance of this item
		GetContainer().RemoveItem(this, false);
		
		PlayUseSound(user);
		base.OnUse (user);
	}
}

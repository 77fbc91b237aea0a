/*
 * Unlocks the assigned character style and plays the HUD loot sound. It then posts "New style
 * unlocked: " followed by the style's name, and completes at once.
 */
using UnityEngine;

public class CustomizationNode : BaseTopicNode
{	
	public CharacterCustomization customization;
	
	public override void Activate (TopicHandler handler)
	{
		base.Activate(handler);
		CustomizationManager.GetInstance().Unlock(customization);
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.lootSound, "notification");
		
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage("New style unlocked: " + customization.customizationName);
		
		Complete();
	}
}

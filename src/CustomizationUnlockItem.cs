/*
 * A usable item that unlocks a random customization still unlockable, announces it on the HUD,
 * shows a tutorial and removes itself from its container. When nothing is left, it only shows a
 * message and is not removed here.
 */
using UnityEngine;

public class CustomizationUnlockItem : BaseItem {
	public override void OnUse(BaseCharacter user) {
		CharacterCustomization unlocked = Util.GetRandom<CharacterCustomization>(CustomizationManager.GetInstance().GetUnlockableCustomizations());

		HUD hud = Globals.GetInstance().GetDungeon().hud;
		
		this.PlayUseSound(user);

		if (unlocked == null) {
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("There's nothing more you can learn from this.");
		} else {
			Globals.GetInstance().ShowTutorial("tutorial_customization_unlock_item");

			Globals.GetInstance().PlayGlobalSound(hud.lootSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("New style unlocked: " + unlocked.customizationName);
			CustomizationManager.GetInstance().Unlock(unlocked);
			
			this.GetContainer().RemoveItem(this, false);
		}
		
		base.OnUse(user);
	}
}

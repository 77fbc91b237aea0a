/*
 * Lets a player pick up the attached item. If the inventory add succeeds, this pickup object is
 * destroyed; if it fails, the pickup stays and the HUD shows a no-room message with the error
 * sound.
 */
using UnityEngine;

public class ItemPickupInteractor : MonoBehaviour, Interactable {
	public BaseItem item;

	public bool IsInteractable(Player player) {
		return true;
	}

	public virtual string GetInteractText(Player player) {
		return "Pick up\n" + item.GetFormattedName();
	}

	public void OnInteract(Player player) {
		if (player.GetInventory().AddItem(item, true)) {
			Destroy(this.gameObject);
		}
		else {
			HUD hud = Globals.GetInstance().GetDungeon().hud;
			hud.AddCombatMessage("No room to pick up " + item.GetItemName() + "!");
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
		}
	}

	public void OnTarget(Player player) {}
}

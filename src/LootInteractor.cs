/*
 * Opens the in-game loot menu on this container when the player interacts, plays the model's
 * "Open" animation if one exists and isn't already playing, and listens for the menu closing so it
 * can refresh the player's interaction target.
 */
using UnityEngine;

public class LootInteractor : MonoBehaviour, Interactable {

	public Container container;
	protected Player _player;
	
	public GameObject model;
	
	public bool IsInteractable(Player player)
	{
		return true;
	}
	
	public string GetInteractText(Player player)
	{
		string retVal = "Loot\n" + container.containerName;
		// Adds "(EMPTY)" only when there are neither regular nor special items.
		if(container.GetItems(false).Count == 0 && !container.HasSpecialItems())
		{
			retVal += "(EMPTY)";
		}
		return retVal;
	}
	
	public virtual void OnInteract(Player player)
	{
		_player = player;
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.lootMenu);
		dungeon.ingameMenu.lootMenu.SetOtherContainer(container);
		// OnLootMenuClosed removes this handler again, so each interaction leaves no lasting
		// subscription.
		dungeon.ingameMenu.lootMenu.onClose += OnLootMenuClosed;
		if(model != null && model.GetComponent<Animation>() != null && !model.GetComponent<Animation>().IsPlaying("Open"))
		{
			model.GetComponent<Animation>().Play("Open");
		}
	}

	public void OnLootMenuClosed() {
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.lootMenu.onClose -= OnLootMenuClosed;
		// Relies on _player having been set by OnInteract before the menu closed.
		_player.UpdateInteractionTarget();
		_player = null;
	}
	
	public void OnTarget(Player player)
	{
	}
}

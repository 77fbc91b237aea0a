/*
 * Decides where the courier run box's contents go, and moves them as a side effect of IsValid. If
 * every item passes the inventory's own add check and the new stacks fit the slot limit, all items
 * go into the player's inventory and it returns true. Otherwise all of them go to the global stash
 * and it returns false. Either way, each item gets a HUD message.
 */
using UnityEngine;
using System.Collections.Generic;

public class CourierRunRedeemTransition : TopicTransition 
{
	public override bool IsValid(TopicHandler handler)
	{	
		bool canAdd = true;
		Container inventory = Globals.GetInstance().GetPlayer().GetInventory();
		int newSlots = 0;
		
		// A single item that cannot be added sends the whole box to the stash; items are never
		// split between the two containers.
		foreach(BaseItem item in Globals.GetInstance().courierRunBox.GetItems(false))
		{
			if(!inventory.CanAddItem(item, item.GetCount()))
			{
				canAdd = false;
				break;
			}
			// Each item that starts a stack of its own takes a slot, so together they must fit too.
			if(!item.GetPrefab().pooled || inventory.GetItemByPrefab(item.GetPrefab()) == null)
			{
				newSlots++;
			}
		}
		// A negative slotLimit means no limit. For example, 18 items held, a limit of 20 and 3 new
		// slots gives 21 > 20, so the box goes to the stash.
		if(inventory.slotLimit >= 0 && inventory.GetItems().Count + newSlots > inventory.slotLimit)
		{
			canAdd = false;
		}
		
		if(!canAdd)
		{
			// Iterates a copy, so changes to the box while items are being added cannot disturb
			// the loop.
			List<BaseItem> remove = new List<BaseItem>(Globals.GetInstance().courierRunBox.GetItems(false));
			foreach(BaseItem item in remove)
			{
				// Adds one unit per pass, GetCount times.
				for (int count = item.GetCount(); count > 0; count--)
				{
					Globals.GetInstance().globalContainer.AddItem(item, true);
				}
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage(item.GetItemName() + " was added to your Stash.");
			}
			
			return false;
		}
		else
		{
			List<BaseItem> remove = new List<BaseItem>(Globals.GetInstance().courierRunBox.GetItems(false));
			foreach(BaseItem item in remove)
			{
				for (int count = item.GetCount(); count > 0; count--)
				{
					Globals.GetInstance().GetPlayer().GetInventory().AddItem(item, true);
				}
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage(item.GetItemName() + " was added to your inventory.");
			}
		}
		
		return true;
	}
}

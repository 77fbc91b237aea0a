using UnityEngine;
using System.Collections.Generic;

public class CourierRunRedeemTransition : TopicTransition 
{
	public override bool IsValid(TopicHandler handler)
	{	
		bool canAdd = true;
		
		// All-or-nothing: if any item fails to fit, the whole box goes to the stash.
		foreach(BaseItem item in Globals.GetInstance().courierRunBox.GetItems(false))
		{
			if(!Globals.GetInstance().GetPlayer().GetInventory().CanAddItem(item, item.GetCount()))
			{
				canAdd = false;
				break;
			}
		}
		
		if(!canAdd)
		{
			// Items are copied to a list first because AddItem may take them out of the box while
			// it is being enumerated.
			List<BaseItem> remove = new List<BaseItem>(Globals.GetInstance().courierRunBox.GetItems(false));
			foreach(BaseItem item in remove)
			{
				for (int count = item.GetCount(); count > 0; count--)
				{
					Globals.GetInstance().globalContainer.AddItem(item, true);
				}
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage(item.GetItemName() + " was added to your Stash.");
			}
			
			// Also moves items as a side effect, so each validity check may deliver the rewards.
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

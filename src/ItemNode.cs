/*
 * Gives or takes copies of an item for the handler's initiator, depending on the sign of count,
 * then finishes the node. A positive count adds copies one at a time, sending any the inventory
 * can't hold to the global container, and reports both totals on the HUD. A negative count removes
 * its absolute amount only when the inventory holds that many, moving them into pool if one is
 * set. A count of zero does nothing but complete.
 */
using UnityEngine;

public class ItemNode : BaseTopicNode
{
	public BaseItem item;
	public Container pool;
	public int count = 1;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		BaseCharacter user = _handler.GetInitiator();
		
		int num = count;
		
		if (num > 0)
		{
			int added = 0;
			int tAdd = 0;
			BaseItem it = item;
			
			if (pool != null) {
				// With a pool set, the copies given are the pool's item for the same prefab, not
				// the item field itself.
				it = pool.GetItemByPrefab(item.GetPrefab());
			}
			
			for (int i=0 ; i < num ; i++)
			{
				if (user.GetInventory().CanAddItem(it, 1)) {
					added += 1;
					
					user.GetInventory().AddItem(it, false);
				} else {
					tAdd += 1;
					Globals.GetInstance().globalContainer.AddItem(it, false);
				}
			}
			
			// OnMove runs once for the whole batch, not once per copy.
			if (added+tAdd > 0) {
				it.OnMove();
			}
			
			if (added == 1) {
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Received " + item.GetItemName() + ".");
			} else if (added > 0) {
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Received " + added + " " + item.GetItemName() + ".");
			}
			
			if (tAdd == 1) {
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Added " + item.GetItemName() + " to stash.");
			} else if (tAdd > 0) {
				Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Added " + tAdd + " " + item.GetItemName() + " to stash.");
			}
		}
		else if (num < 0)
		{
			// For example, a count of -3 removes three copies, and only if the inventory's stack
			// for that prefab holds at least three.
			num = Mathf.Abs(num);
			
			bool success = false;
			
			if (user.GetInventory().GetItemByPrefab(item.GetPrefab()) != null && user.GetInventory().GetItemByPrefab(item.GetPrefab()).GetCount() >= num) {
				
				if (pool != null) {
				
					for (int i=0 ; i < num ; i++) {
						BaseItem it = user.GetInventory().GetItemByPrefab(item.GetPrefab());
						
						pool.AddItem(it, false);
					}
				
					success = true;
				} else {
				
					user.GetInventory().RemoveItemsByPrefab(item.GetPrefab(), num);
				
					success = true;
				}
			}
			
			if (success) {
				item.OnMove();
				if (num == 1) {
					Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed " + item.GetItemName() + ".");
				} else {
					Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Removed " + num + " " + item.GetItemName() + ".");
				}
				
				Globals.GetInstance().PlayGlobalSound(item.GetMoveSound(), "item");
			}
		}
		
		// Complete is reached on every path, including a zero count and a removal that failed.
		Complete();
	}
}

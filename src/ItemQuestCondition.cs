/*
 * Progress is the number of the given item in the current player's inventory, or 0 with no player.
 * It is refreshed through an item-count callback on Globals and marked player-specific.
 */
using UnityEngine;

public class ItemQuestCondition : BaseQuestCondition 
{
	public BaseItem item;
	
	public override int GetCurrentProgress(QuestManager.QuestConditionState state)
	{
		Player player = Globals.GetInstance().GetPlayer();
		if (player == null)
			return 0;
		int item_count = player.inventory.GetItemCount(this.item);
		return item_count;
	}
	
	public override void RegisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().AddItemCountChangeCallback(this.item, state.UpdateQuest);
	}
	
	public override void UnregisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().RemoveItemCountChangeCallback(this.item, state.UpdateQuest);
	}
	
	public override bool IsPlayerSpecificCondition()
	{
		return true;
	}
}

/*
 * Transition that is valid once a container holds at least requiredCount of an item.
 */
using UnityEngine;

public class ItemTransition : TopicTransition
{
	public Container container;
	public BaseItem item;
	public int requiredCount;

	public override bool IsValid(TopicHandler handler)
	{
		Container target = container;
		if (target == null)
		{
			// With no container set, the player's inventory is checked.
			target = Globals.GetInstance().GetPlayer().GetInventory();
		}
		if (target.GetItemCount(item) >= requiredCount)
		{
			return true;
		}
		return false;
	}
}

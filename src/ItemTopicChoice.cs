/*
 * Decides whether a dialogue choice is shown, based on how many matching items the initiator
 * carries. A choice can test a specific item prefab or a tag list, and showIfRequirementUnmet
 * inverts the result.
 */
using UnityEngine;

public class ItemTopicChoice : TopicChoice
{
	public BaseItem item;

	public string requiredItemTags;
	public int requiredCount = 1;

	/// <summary>
	/// When set, the choice is shown only while the requirement is not met.
	/// </summary>
	public bool showIfRequirementUnmet;

	public override bool IsValid(BaseCharacter initiator)
	{
		if (initiator == null)
		{
			// With no initiator, the choice is shown only when it is meant for the unmet case.
			return true == showIfRequirementUnmet;
		}
		if (item != null)
		{
			BaseItem inventoryItem = initiator.GetInventory().GetItemByPrefab(item.GetPrefab());
			if (inventoryItem == null)
			{
				return true == showIfRequirementUnmet;
			}
			// Example: requiredCount 3, a stack of 2 and the flag false gives false == true, so
			// the choice is hidden.
			return (inventoryItem.GetCount() >= requiredCount) == !showIfRequirementUnmet;
		}
		if (requiredItemTags != string.Empty)
		{
			int count = 0;
			// Adds up the stack counts of every item that carries all the tags.
			foreach (BaseItem i in initiator.GetInventory().GetItems(false))
			{
				bool valid = true;
				string[] tags = requiredItemTags.Split(',');
				foreach (string tag in tags)
				{
					if (!i.HasItemTag(tag))
					{
						valid = false;
						break;
					}
				}
				if (!valid)
				{
					continue;
				}
				count += i.GetCount();
			}
			return (count >= requiredCount) == !showIfRequirementUnmet;
		}
		// With neither an item nor tags set, the choice is never shown.
		return false;
	}
}

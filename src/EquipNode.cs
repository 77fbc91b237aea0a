/*
 * Equips or unequips an item on a character, then completes whether anything changed or not. A
 * prefab is matched to the character's own inventory copy, while a scene item is used only if it
 * already sits in that inventory.
 */
using UnityEngine;

public class EquipNode : BaseTopicNode
{	
	public BaseCharacter character;
	public BaseEquipment item;
	public bool unequip;
	
	public override void Activate (TopicHandler handler)
	{
		base.Activate(handler);
		
		if(character != null)
		{
			// A prefab was chosen in the editor
			if(item.IsPrefab())
			{
				// Find item in inventory
				BaseItem invItem = character.GetInventory().GetItemByPrefab(item);
				
				if(invItem != null)
				{
					if(unequip)
					{
						character.Unequip(invItem as BaseEquipment);
					}
					else
					{
						character.Equip(invItem as BaseEquipment);
					}
				}
			}
			else if(item.GetContainer() == character.GetInventory())
			{
				if(unequip)
				{
					character.Unequip(item);
				}
				else
				{
					character.Equip(item);
				}
			}
		}
		
		Complete();
	}
}

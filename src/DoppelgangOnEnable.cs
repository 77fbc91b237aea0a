/*
 * Once the character on this object has finished initializing, copies the source character onto
 * it: gender, voice, skin, hair, customizations and a new clone of each inventory item. Clones of
 * items the source has equipped are equipped too. If source is a Player, the current global player
 * is used instead.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoppelgangOnEnable : MonoBehaviour
{
	public BaseCharacter source;

	public void OnEnable()
	{
		GetComponent<BaseCharacter>().ExecuteOnceInitialized(UpdateDoppelganger);
	}

	public void UpdateDoppelganger()
	{
		BaseCharacter target = GetComponent<BaseCharacter>();
		// The inventory is cleared first so that enabling the object again does not pile up
		// duplicate copies.
		target.inventory.Clear();

		if (source is Player)
		{
			source = Globals.GetInstance().GetPlayer();
		}

		target.female = source.female;
		target.ResetContextTags();
		target.characterModel.GenerateCharacter();
		target.voicePitch = source.voicePitch;
		target.voiceSet = source.voiceSet;

		target.characterModel.skinColor = source.characterModel.skinColor;
		target.characterModel.hairColor = source.characterModel.hairColor;
		target.characterModel.customizations = new List<CharacterCustomization>(source.characterModel.customizations);
		target.characterModel.ApplyCustomizations();

		foreach (BaseItem item in source.inventory.GetActualItemsList())
		{
			// copy the item over...
			GameObject new_item_go = (GameObject)Instantiate(item.gameObject);
			BaseItem new_item = new_item_go.GetComponent<BaseItem>();
			new_item.SetContainer(target.inventory);
			// Clones are marked non-unique and have their user cleared, so the copy does not claim
			// the source's unique item or its owner before it is equipped.
			new_item.isUnique = false;
			target.inventory.AddItem(new_item);

			BaseEquipment equip = new_item as BaseEquipment;
			if (equip != null)
			{
				equip.user = null;
				if (equip is Weapon)
				{
					(equip as Weapon).Reset();
				}

				// Checks whether the source has the original item equipped, then equips the clone
				// on the target.
				if (source.IsEquipped(item as BaseEquipment))
				{
					target.Equip(equip);
				}

				if (equip is Weapon)
				{
					target.FinalizeWeaponEquip(equip as Weapon);
				}
			}
		}

		target.UpdateDefaultWeapon();
	}
}

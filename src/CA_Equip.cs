/*
 * Equips the resolved character with the inventory item matching the prefab of item. Weapons also
 * go through FinalizeWeaponEquip. Completes immediately.
 */
using UnityEngine;

public class CA_Equip : CutsceneAction {
	public BaseCharacter target;
	public BaseItem item;

	public override void Activate() {
		BaseCharacter targ = Globals.GetInstance().GetCharacter(this.target);
		BaseItem targItem = targ.inventory.GetItemByPrefab(this.item.GetPrefab());

		BaseEquipment targEquip = targItem as BaseEquipment;

		targ.Equip(targEquip);

		if (targItem is Weapon) {
			targ.FinalizeWeaponEquip(targItem as Weapon);
		}

		this.Complete();
	}
}

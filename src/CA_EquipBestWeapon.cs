/*
 * The resolved character picks a weapon through EquipAvailableWeapon, finalizes that equip, and
 * the action completes immediately.
 */
using UnityEngine;

public class CA_EquipBestWeapon : CutsceneAction {
	public BaseCharacter target;

	public override void Activate() {
		BaseCharacter targ = Globals.GetInstance().GetCharacter(this.target);

		Weapon bestWeapon = targ.EquipAvailableWeapon();

		targ.FinalizeWeaponEquip(bestWeapon);

		this.Complete();
	}
}

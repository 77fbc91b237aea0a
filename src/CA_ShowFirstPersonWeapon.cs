/*
 * Reactivates the player's first-person weapon container. When reequipWeapon is set, it re-equips
 * the current weapon and plays its use sound.
 */
using UnityEngine;

public class CA_ShowFirstPersonWeapon : CutsceneAction
{
	public bool reequipWeapon = true;

	public override void Activate()
	{
		Player player = Globals.GetInstance().GetPlayer();
		player.firstPersonWeaponContainer.SetActive( true );
		if ( reequipWeapon )
		{
			player.Equip(player.GetEquippedWeapon());
			player.GetEquippedWeapon().PlayUseSound(player);
		}
		Complete();
	}
}

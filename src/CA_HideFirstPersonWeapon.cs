/*
 * Deactivates the player's first-person weapon container and completes in the same call.
 */
using UnityEngine;

public class CA_HideFirstPersonWeapon : CutsceneAction
{
	public override void Activate()
	{
		Player player = Globals.GetInstance().GetPlayer();
		player.firstPersonWeaponContainer.SetActive( false );
		Complete();
	}
}

/*
 * Asks the player to uncrouch and completes at once.
 */
using UnityEngine;

public class CA_Uncrouch : CutsceneAction
{
	public override void Activate()
	{
		Player player = Globals.GetInstance().GetPlayer();
		player.TryUncrouch();
		Complete();
	}
}

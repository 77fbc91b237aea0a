/*
 * Switches the player out of third-person view and completes at once, so it never holds up the
 * cutscene.
 */
using UnityEngine;

public class CA_FirstPerson : CutsceneAction
{
	public override void Activate()
	{
		Globals.GetInstance().GetPlayer().SetThirdPerson(false);
		Complete();
	}
}

/*
 * Resets the player's third-person view and completes at once.
 */
using UnityEngine;

public class CA_ResetThirdPerson : CutsceneAction
{
	public override void Activate()
	{
		// The camera is put back under the player only when the player is not controlling it.
		// CheckParentChange follows right after that reparent.
		if (!Globals.GetInstance().GetPlayer().IsControllingCamera())
		{
			Camera.main.transform.parent = Globals.GetInstance().GetPlayer().transform;
		    Globals.GetInstance().GetMainCamera().CheckParentChange();
		}
		Globals.GetInstance().GetPlayer().ResetThirdPerson();
		Complete();
	}
}

/*
 * Base for camera steps. It puts the player in third person, detaches the main camera from its
 * parent, and completes every other enabled camera action, so only one of them controls the
 * camera.
 */
using UnityEngine;

public class CameraCutsceneAction : CutsceneAction
{
	public override void Activate()
	{
		base.Activate();
		Globals.GetInstance().GetPlayer().SetThirdPerson(true);
		Camera.main.transform.parent = null;
		foreach (CutsceneAction action in _context.GetActions())
		{
			if (action.enabled
			    && action != this
				&& action is CameraCutsceneAction)
			{
				action.Complete();
			}
		}
	}
}

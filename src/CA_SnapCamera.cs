/*
 * Places the main camera exactly at the target's position and rotation, and completes. It takes
 * the field of view from a helper component when the target has one.
 */
using UnityEngine;

public class CA_SnapCamera : CameraCutsceneAction
{
	public GameObject target;

	public override void Activate()
	{
		// Base activation puts the player in third person, detaches the camera and completes other
		// camera actions.
		base.Activate();
		CutsceneCameraPositionHelper helper = target.GetComponent<CutsceneCameraPositionHelper>();
		Camera cam = Globals.GetInstance().GetMainCamera().camera;
		if (helper != null)
		{
			cam.fieldOfView = helper.fieldOfView;
		}
		cam.transform.position = target.transform.position;
		cam.transform.rotation = target.transform.rotation;
		Complete();
	}
}

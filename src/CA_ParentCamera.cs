/*
 * Reparents the main camera under the given transform and completes at once. A null parent moves
 * it to the scene root.
 */
using UnityEngine;

public class CA_ParentCamera : CutsceneAction
{
	public Transform parent;

	public override void Activate()
	{
		Camera.main.transform.parent = parent;
		Complete();
	}
}

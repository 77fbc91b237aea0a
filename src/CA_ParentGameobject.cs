/*
 * Reparents the target object under the given transform and completes at once. A null parent moves
 * it to the scene root.
 */
using UnityEngine;

public class CA_ParentGameobject : CutsceneAction
{
	public GameObject target;
	public Transform parent;

	public override void Activate()
	{
		target.transform.parent = parent;
		Complete();
	}
}

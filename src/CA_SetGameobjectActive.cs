/*
 * Looks up the target through Globals, sets it active or inactive, and completes at once.
 */
using UnityEngine;

public class CA_SetGameobjectActive : CutsceneAction
{
	public GameObject target;
	public bool setActive = true;

	public override void Activate()
	{
		GameObject newTarget = Globals.GetInstance().GetGameObject(target);
		newTarget.SetActive(setActive);
		Complete();
	}
}

/*
 * Puts the replacement object in the old object's place. It copies the parent and the local scale,
 * position and rotation, destroys the old object and completes.
 */
using UnityEngine;

public class CA_ReplaceGameobject : CutsceneAction
{
	public GameObject oldGameObject;
	public GameObject replacement;

	public override void Activate()
	{
		GameObject oldObj = Globals.GetInstance().GetGameObject(oldGameObject);
		GameObject newObj = Globals.GetInstance().GetGameObject(replacement);
		newObj.transform.parent = oldObj.transform.parent;
		newObj.transform.localScale = oldObj.transform.localScale;
		newObj.transform.localPosition = oldObj.transform.localPosition;
		newObj.transform.localRotation = oldObj.transform.localRotation;
		// The old object is detached and deactivated before Destroy, which only takes effect
		// later, so it leaves the hierarchy and the view this frame.
		oldObj.transform.parent = null;
		oldObj.gameObject.SetActive(false);
		GameObject.Destroy(oldObj.gameObject);
		Complete();
	}
}

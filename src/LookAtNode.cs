/*
 * Dialogue node that turns a character's head toward a target or stops it looking, then completes.
 */
using UnityEngine;

public class LookAtNode : BaseTopicNode
{
	public BaseCharacter character;
	public GameObject target;

	public float lookSpeed = 3f;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		// The target is resolved through Globals; a null result makes the character stop looking.
		GameObject targetObject = Globals.GetInstance().GetGameObject(target);
		if (targetObject == null)
		{
			character.characterModel.StopLooking();
		}
		else
		{
			if (targetObject.GetComponent<BaseCharacter>() != null)
			{
				// For characters, the look target becomes their eyes object instead of their root
				// object.
				targetObject = targetObject.GetComponent<BaseCharacter>().eyes;
			}
			character.characterModel.StartLooking(targetObject, lookSpeed);
		}
		Complete();
	}
}

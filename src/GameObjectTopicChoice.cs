/*
 * Offers the choice only while the target's own active flag equals activeState, ignoring its
 * parents.
 */
using UnityEngine;

public class GameObjectTopicChoice : TopicChoice
{
	public GameObject target;
	public bool activeState;

	public override bool IsValid(BaseCharacter initiator)
	{
		return target.activeSelf == activeState;
	}
}

using UnityEngine;

/// <summary>
/// Trigger on a hazardous floor: every character standing on the ground inside it gets the
/// condition, again each physics step, so an Extend condition lasts while they stay.
/// </summary>
public class FloorTrigger : MonoBehaviour
{
	public Condition condition;

	public void OnTriggerStay(Collider other)
	{
		// Trigger messages reach disabled behaviours too, so the flag is checked here.
		if (!enabled)
		{
			return;
		}
		BaseCharacter character = BaseCharacter.GetCharacterFromCollider(other);
		if (character != null && character.IsGrounded())
		{
			character.AddCondition(condition, null);
		}
	}
}

/*
 * Calls Unstuck on the player when a player's collider enters this trigger; anything else is
 * ignored.
 */
using UnityEngine;

public class ResetPositionTrigger : MonoBehaviour
{
	public void OnTriggerEnter(Collider other)
	{
		BaseCharacter character = BaseCharacter.GetCharacterFromCollider(other);
		if (character != null && character is Player)
		{
			((Player)character).Unstuck();
		}
	}
}

/*
 * Teleports a character to the target's position and rotation, can snap it to the floor, and
 * completes.
 */
using UnityEngine;

public class CA_SnapCharacter : BaseCharacterCutsceneAction
{
	public GameObject target;
	public bool shouldSnapToFloor = false;

	public override void Activate()
	{
		base.Activate();
		character.transform.position = target.transform.position;
		character.SetLookDirection(target.transform.rotation, true);
		if (shouldSnapToFloor)
		{
			// The floor snap runs after the position is set, so it starts from the target
			// position.
			character.SnapToFloor();
		}
		// Movement is cleared so the character does not walk off from the new spot.
		character.SetDesiredMovement(Vector3.zero, true, false);
		Complete();
	}
}

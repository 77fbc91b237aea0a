/*
 * Turns the character's model toward the target resolved through Globals at speed, or stops
 * looking when no target is set. Completes immediately.
 */
using UnityEngine;

public class CA_FaceTarget : BaseCharacterCutsceneAction {
	public GameObject target;
	public float speed = 3f;

	public override void Activate() {
		if (this.target != null) {
			this.character.characterModel.StartLooking(Globals.GetInstance().GetGameObject(this.target), this.speed);
		} else {
			this.character.characterModel.StopLooking();
		}

		this.Complete();
	}
}

/*
 * On enable, a living character's model turns toward the target at lookSpeed, or stops looking if
 * no target is set. Disabling always stops looking.
 */
using UnityEngine;

public class Anim_LookAtTargetOnEnable : MonoBehaviour {
	public BaseCharacter character;

	public GameObject target;
	public float lookSpeed = 3f;

	public void OnEnable() {
		if (!this.character.IsAlive()) {
			return;
		}

		if (this.target != null) {
			this.character.characterModel.StartLooking(this.target, lookSpeed);
		} else {
			this.character.characterModel.StopLooking();
		}
	}

	public void OnDisable() {
		this.character.characterModel.StopLooking();
	}
}

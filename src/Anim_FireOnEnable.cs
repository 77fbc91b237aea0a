/*
 * While enabled, a living character holds the trigger of its equipped weapon, starting from
 * startCharge with nextFire zeroed. On disable the trigger is released and shots are stopped,
 * whether or not the character is alive.
 */
using UnityEngine;

public class Anim_FireOnEnable : MonoBehaviour {
	public BaseCharacter character;

	public float startCharge;

	public void OnEnable() {
		if (!this.character.IsAlive()) {
			return;
		}

		this.character.GetEquippedWeapon().SetCharge(this.startCharge);
		
		this.character.GetEquippedWeapon().nextFire = 0f;
		this.character.GetEquippedWeapon().OnTriggerDown();
	}

	public void OnDisable() {
		this.character.GetEquippedWeapon().OnTriggerUp();
		this.character.GetEquippedWeapon().StopShots();
	}
}

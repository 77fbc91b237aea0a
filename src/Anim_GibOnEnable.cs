/*
 * On enable, the character is killed if it is still alive. Then the named limb's health drops by
 * 1000 and that limb is refreshed.
 */
using RootMotion.Demos;
using RootMotion.FinalIK;

using UnityEngine;

public class Anim_GibOnEnable : MonoBehaviour {
	public BaseCharacter character;

	public string limbStateName;

	public void OnEnable() {
		if (this.character.IsAlive()) {
			this.character.Die(null);
		}

		this.character.ModifyLimbHealth(this.character.GetLimbState(this.limbStateName), -1000);
		this.character.UpdateLimb(this.character.GetLimbState(this.limbStateName));
	}
}

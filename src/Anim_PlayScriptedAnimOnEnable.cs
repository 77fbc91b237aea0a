/*
 * While enabled, a living character plays the clip as a scripted animation. On disable the clip is
 * cleared by passing null. A missing or dead character is skipped both times.
 */
using UnityEngine;

public class Anim_PlayScriptedAnimOnEnable : MonoBehaviour {
	public BaseCharacter character;

	public AnimationClip clip;

	public void OnEnable() {
		if (this.character == null) {
			return;
		}

		if (!this.character.IsAlive()) {
			return;
		}

		this.character.PlayScriptedAnimation(clip);
	}

	public void OnDisable() {
		if (this.character == null) {
			return;
		}

		if (!this.character.IsAlive()) {
			return;
		}
		
		this.character.PlayScriptedAnimation(null);
	}
}

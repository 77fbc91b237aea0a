/*
 * On enable, the target Animation crossfades to the assigned clip over crossfadeTime seconds.
 * Nothing happens without a target.
 */
using UnityEngine;

public class Anim_PlayAnimOnEnable : MonoBehaviour {
	public Animation target;

	public AnimationClip clip;

	public float crossfadeTime = 0.25f;

	public void OnEnable() {
		if (this.target == null) {
			return;
		}

		this.target.clip = this.clip;
		this.target.CrossFade(this.clip.name, this.crossfadeTime);
	}
}

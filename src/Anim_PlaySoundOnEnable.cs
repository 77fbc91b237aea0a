/*
 * On enable, the clip is played by the first route that applies: the character speaks it with
 * captions, the source's AudioSource plays it, or it plays as a positional sound at the source or
 * at this object.
 */
using UnityEngine;

public class Anim_PlaySoundOnEnable : MonoBehaviour
{
	public BaseCharacter character;
	
	public GameObject source;

	public AudioClip clip;
	public string captions;

	public void OnEnable() {
		if (this.character != null) {
			this.character.Say(this.clip, 0f, this.captions);
		} else if (this.source != null) {
			if (this.source.GetComponent<AudioSource>() != null) {
				this.source.GetComponent<AudioSource>().clip = this.clip;
				this.source.GetComponent<AudioSource>().Play();
			} else {
				// A source with no AudioSource only supplies the position.
				GameSound.PlaySound(this.clip, this.source.transform.position);
			}
		} else {
			GameSound.PlaySound(this.clip, base.transform.position);
		}
	}
}

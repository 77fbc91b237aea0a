/*
 * Each time this component is enabled, the dungeon's level music is switched to the assigned clip.
 */
using UnityEngine;

public class Anim_ChangeMusicOnEnable : MonoBehaviour {
	public AudioClip music;
	
	public void OnEnable() {
		Globals.GetInstance().GetDungeon().SetLevelMusic(this.music);
	}
}

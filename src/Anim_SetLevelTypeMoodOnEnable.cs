/*
 * On enable, the dungeon's mood is set to the chosen level type.
 */
using UnityEngine;

public class Anim_SetLevelTypeMoodOnEnable : MonoBehaviour {
	public LevelType levelType;
	
	public void OnEnable() {
		Globals.GetInstance().GetDungeon().SetMood(this.levelType);
	}
}

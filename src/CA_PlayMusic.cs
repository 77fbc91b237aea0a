/*
 * Hands the clip to the dungeon as its level music and completes at once.
 */
using UnityEngine;

public class CA_PlayMusic : CutsceneAction
{
	public AudioClip music;

	public override void Activate()
	{
		Globals.GetInstance().GetDungeon().SetLevelMusic(music);
		Complete();
	}
}

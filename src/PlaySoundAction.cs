/*
 * Condition action that plays a clip either through the target character's condition audio source
 * or through GameSound at the target's position, always succeeding.
 */
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserDataAttribute]
public class PlaySoundAction : ConditionAction
{
	public AudioClip clip;
	public bool targetSelf;
	public bool playFromCharacter = true;
	
	public PlaySoundAction()
	{
	}
	
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(targetSelf == true)
		{
			target = condition.GetCharacter();
		}
		
		if(playFromCharacter == true)
		{
			target.conditionAudioSource.clip = clip;
			// The clip is assigned even when the source is disabled, but it plays only when the
			// source is enabled.
			if(target.conditionAudioSource.enabled == true)
			{
				target.conditionAudioSource.Play();
			}
		}
		else
		{
			GameSound.PlaySound(clip, target.transform.position);
		}

		return true;
	}
}

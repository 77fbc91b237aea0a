/*
 * Starts a scripted animation on a character and holds the cutscene for the clip's length in
 * unpaused scaled time.
 */
using UnityEngine;

public class CA_PlayScriptedAnimation : CutsceneAction
{
	public BaseCharacter character;
	public float crossfadeDuration = 0.25f;
	public AnimationClip clip;
	protected float _duration;

	public override void Activate()
	{
		Globals.GetInstance().GetCharacter(character).PlayScriptedAnimation(clip, crossfadeDuration);
		if (clip != null)
		{
			_duration = clip.length;
		}
		else
		{
			// Without a clip the step still waits for the crossfade, so a null clip with a 0.25
			// crossfade lasts 0.25 seconds.
			_duration = crossfadeDuration;
		}
		// A zero duration completes at activation. Update counts down only while _duration is
		// above 0, so it never completes a second time.
		if (_duration == 0)
		{
			Complete();
		}
	}

	public override void Update()
	{
		// don't animate if world is paused
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		if (_duration > 0)
		{
			_duration -= Time.deltaTime;
			if (_duration <= 0)
			{
				_duration = 0;
				Complete();
			}
		}
	}

	public override void Skip()
	{
		Complete();
	}
}

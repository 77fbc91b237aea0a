/*
 * Makes a character speak, either a given clip with captions or a line for a topic. The cutscene
 * waits for the speech to finish, counted in unpaused time.
 */
using UnityEngine;

public class CA_Say : BaseCharacterCutsceneAction
{
	public string topic = string.Empty;
	public AudioClip clip;
	public string captions;
	protected float _duration;

	public override void Activate()
	{
		if (clip != null)
		{
			Globals.GetInstance().GetCharacter(character).Say(clip, 0, captions);
			// The clip length is divided by voice pitch: a 3 second clip at pitch 1.5 lasts 2
			// seconds.
			_duration = clip.length / character.voicePitch;
		}
		else
		{
			// For a topic, the speaking call itself returns the duration. A zero duration
			// completes at once.
			_duration = Globals.GetInstance().GetCharacter(character).Say(topic);
		}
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
			_duration -= RealTime.deltaTime;
			if (_duration <= 0)
			{
				_duration = 0;
				Complete();
			}
		}
	}

	public override void Skip()
	{
		// Skip silences the character by saying a null clip with empty captions.
		Globals.GetInstance().GetCharacter(character).Say((AudioClip)null, 0, string.Empty);
	}
}

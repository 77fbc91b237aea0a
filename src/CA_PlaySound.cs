/*
 * Plays a clip as a cutscene step and completes after the clip's length in unpaused time. It plays
 * through the emitter's own AudioSource if there is one, otherwise through a GameSound parented to
 * the emitter, or played non-spatially when there is no emitter. Captions are shown for the same
 * length. Skip stops what was started and clears the captions.
 */
using UnityEngine;

public class CA_PlaySound : CutsceneAction
{
	public AudioClip sound;
	public GameObject soundEmitter;
	public string captions = string.Empty;
	protected GameSound _gameSound;
	protected float _timeLeft;

	public override void Activate()
	{
		if (soundEmitter != null)
		{
			if (soundEmitter.GetComponent<AudioSource>() != null)
			{
				AudioSource source = soundEmitter.GetComponent<AudioSource>();
				// Pitch is reset to 1 so playback lasts exactly the clip length used for the
				// countdown.
				source.pitch = 1;
				source.clip = sound;
				source.Play();
			}
			else
			{
				_gameSound = GameSound.PlaySound(sound);
				// PlaySound returns null when there is no clip.
				if (_gameSound != null)
				{
					_gameSound.transform.parent = soundEmitter.transform;
					Util.InitializeTransform(_gameSound.gameObject);
				}
			}
		}
		else
		{
			_gameSound = GameSound.PlaySound(sound);
			if (_gameSound != null)
			{
				// A spatialBlend of 0 makes the sound fully 2D, since there is no emitter to place
				// it.
				_gameSound.GetComponent<AudioSource>().spatialBlend = 0;
			}
		}
		if (captions != string.Empty && sound != null)
		{
			Globals.GetInstance().captions.ShowCaptions(captions, sound.length);
		}
		if (sound != null)
		{
			_timeLeft = sound.length;
		}
		else
		{
			// A null clip completes at once and leaves _timeLeft at 0, so Update does nothing.
			Complete();
		}
	}

	public override void Update()
	{
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		if (_timeLeft > 0)
		{
			_timeLeft -= RealTime.deltaTime;
			if (_timeLeft <= 0)
			{
				_timeLeft = 0;
				Complete();
			}
		}
	}

	public override void Skip()
	{
		if (_gameSound != null)
		{
			_gameSound.Pool();
		}
		else
		{
			if (soundEmitter != null)
			{
				AudioSource source = soundEmitter.GetComponent<AudioSource>();
				if (source != null)
				{
					// A looping emitter is left playing when the step is skipped.
					if (!source.loop)
					{
						source.Stop();
					}
				}
			}
		}

		if (captions != string.Empty)
		{
			// An empty caption with zero duration clears any caption still on screen.
			Globals.GetInstance().captions.ShowCaptions(string.Empty, 0);
		}
	}
}

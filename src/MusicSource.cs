/*
 * Base music player built on the AudioSource of the same object. Activate and Deactivate ignore
 * repeated calls, reset playback, and call virtual hooks for subclasses. UpdateMusic forwards to
 * _UpdateMusic only while active.
 */
using UnityEngine;

public class MusicSource : MonoBehaviour
{
	protected bool _activated;

	public MusicSource() { }

	public virtual void OnLevelWasLoaded(int level)
	{

	}

	protected virtual void _Activate()
	{

	}

	protected virtual void _Deactivate()
	{

	}

	public void Activate()
	{
		if (!_activated)
		{
			_activated = true;
			GetComponent<AudioSource>().timeSamples = 0;
			GetComponent<AudioSource>().clip = null;
			// Music keeps playing even while the AudioListener is paused.
			GetComponent<AudioSource>().ignoreListenerPause = true;
			_Activate();
			UpdateMusic();
		}
	}

	public virtual void Deactivate()
	{
		if (_activated)
		{
			_activated = false;
			GetComponent<AudioSource>().Stop();
			GetComponent<AudioSource>().timeSamples = 0;
			GetComponent<AudioSource>().clip = null;
			_Deactivate();
		}
	}

	public void UpdateMusic()
	{
		if (!_activated)
		{
			return;
		}

		_UpdateMusic();
	}

	protected virtual void _UpdateMusic()
	{

	}
}

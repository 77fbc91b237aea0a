/*
 * Dialogue node that plays a sound and completes at once, without waiting for the sound to finish.
 */
using UnityEngine;

public class SoundNode : BaseTopicNode
{
	public AudioClip sound;
	public GameObject soundEmitter;

	protected GameSound _gameSound;

	public override void Activate(TopicHandler handler)
	{
		if (soundEmitter != null)
		{
			// An AudioSource already on the emitter is reused, with its pitch reset to 1 before
			// playing.
			if (soundEmitter.GetComponent<AudioSource>() != null)
			{
				AudioSource emitter = soundEmitter.GetComponent<AudioSource>();
				emitter.pitch = 1f;
				emitter.clip = sound;
				emitter.Play();
			}
			else
			{
				_gameSound = GameSound.PlaySound(sound);
				// Otherwise a spawned GameSound is parented to the emitter, and its transform is
				// initialized so it plays from there.
				_gameSound.transform.parent = soundEmitter.transform;
				Util.InitializeTransform(_gameSound.gameObject);
			}
		}
		else
		{
			_gameSound = GameSound.PlaySound(sound);
			// With no emitter, spatialBlend 0 makes the sound fully 2D, so it is heard the same
			// everywhere.
			_gameSound.GetComponent<AudioSource>().spatialBlend = 0f;
		}
		Complete();
	}
}

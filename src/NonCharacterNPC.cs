/*
 * Acts as a conversation actor without a full character. Start builds the optional character model
 * and a child "Voice" audio source on the "Voices" mixer group. Each frame, Update holds the head
 * limb at identity rotation and drives the model's mouth from the loudness of whatever
 * PlayTopicSound started. The topic handler calls OnBecomeActor and OnBecomeNonActor to start and
 * stop the model looking at the initiator's eyes.
 */
using UnityEngine;

public class NonCharacterNPC : MonoBehaviour, TopicActor
{
	public string characterName;
	
	protected CharacterModel _characterModel;
	
	public AudioSource voiceAudioSource;
	
	public bool mouthOpen = false;
	
	public float mouthOpenThreshhold = 0;
	
	protected float[] voiceSamples;
	
	public void Start()
	{
		_characterModel = GetComponent<CharacterModel>();
		if(_characterModel != null)
		{
			_characterModel.GenerateCharacter();
		}
		
		GameObject audio = new GameObject("Voice");
		audio.transform.parent = transform;
		audio.InitializeTransform();
		
		voiceAudioSource = audio.AddComponent<AudioSource>();
		voiceAudioSource.outputAudioMixerGroup = 
			Globals.GetInstance().worldSoundMixer.FindMatchingGroups("Voices")[0];
		voiceAudioSource.minDistance = 3;
		voiceAudioSource.playOnAwake = false;
		voiceAudioSource.spatialBlend = 1;
		
		// GetRMS reads 4096 samples per channel into this buffer.
		voiceSamples = new float[1024 * 4];
	}
	
	public void Update()
	{
		if (_characterModel != null)
		{
			foreach (CharacterLimb l in _characterModel.GetLimbs())
			{
				if (l.limbName == "head")
					l.transform.localRotation = Quaternion.identity;
			}
		}
		
		if(voiceAudioSource != null && voiceAudioSource.isPlaying)
		{
			// Hysteresis on summed RMS. Below 0.05 the mouth closes and the threshold resets to
			// 0.05; a louder value opens the mouth and becomes the new threshold. Example: at
			// threshold 0.2, a reading of 0.18 keeps the current state, while 0.14, which is under
			// 0.15, closes the mouth and drops the threshold to 0.15.
			float rms = GetRMS(0) + GetRMS(1);
			if (rms < 0.05f)
			{
				mouthOpenThreshhold = .05f;
				mouthOpen = false;
			}
			else if (rms > mouthOpenThreshhold)
			{
				mouthOpenThreshhold = rms;
				mouthOpen = true;
			}
			else if (rms < mouthOpenThreshhold * .75f)
			{
				mouthOpenThreshhold = mouthOpenThreshhold * .75f;
				mouthOpen = false;
			}
		}
		else
		{
			mouthOpen = false;
		}
		
		if (_characterModel != null)
		{
			_characterModel.mouthOpen = mouthOpen;
		}
	}
	
	protected float GetRMS(int channel)
	{
		voiceAudioSource.GetOutputData(voiceSamples, channel);
		float rms = 0.0f;
		
		for (int i = 0; i < voiceSamples.Length; i++)
		{
			rms += voiceSamples[i] * voiceSamples[i];
		}
		
		return Mathf.Sqrt(rms / voiceSamples.Length);
	}
	
	public float PlayTopicSound(AudioClip clip, TopicHandler handler = null)
	{
		// Resetting the threshold to 0 lets the first reading at or above 0.05 open the mouth.
		mouthOpenThreshhold = 0;
		voiceAudioSource.clip = clip;
		// Overrides the fully 3D blend set in Start, so topic lines play non-spatially.
		voiceAudioSource.spatialBlend = 0;
		if (clip == null)
			return 0;
		voiceAudioSource.Play();
		return clip.length;
	}
	
	public string GetActorName()
	{
		return characterName;
	}
	
	public void OnBecomeActor(TopicHandler handler)
	{
		if (_characterModel != null)
		{
			_characterModel.StartLooking(handler.GetInitiator().eyes, 3.0f);
		}
	}
	
	public void OnBecomeNonActor(TopicHandler handler)
	{
		if (_characterModel != null)
		{
			_characterModel.StopLooking();
		}
	}

	public void StartTopic(Topic topic, BaseCharacter initiator)
	{
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, this, initiator);
	}
}

/*
 * Plays audio clips on reusable GameSound objects so emitters are recycled instead of being
 * created for each sound. PlaySound takes the most recently pooled instance, or builds a new
 * object whose Awake adds an AudioSource, then starts the clip, resets the source's settings and
 * places it. While the world is not paused, Update advances age and returns the instance to the
 * pool once age reaches the clip length. Pool detaches, deactivates and clears the instance and
 * parents it under a shared pool object that survives scene loads; a scene load also pools active
 * instances.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameSound : MonoBehaviour 
{
	[HideInInspector]
	public float age = 0;
	
	protected AudioClip _clip;
	protected AudioSource _source;
	
	/// <summary>
	/// Used as a stack shared by all instances: Pool appends and PlaySound pops from the end; both
	/// it and _poolParent are created lazily by Pool.
	/// </summary>
	public static List<GameSound> _pool = null;
	public static GameObject _poolParent = null;
	
	private void OnLevelWasLoaded(int i) 
	{
		Pool();
	}
	
	public void Awake() 
	{
		_source = GetComponent<AudioSource>();
		if(_source == null)
		{
			_source = gameObject.AddComponent<AudioSource>();
			// Only a newly added source is set to fully 3D here; PlaySound resets spatialBlend to
			// 1 on every play anyway.
			_source.spatialBlend = 1.0f;
		}
	}
	
	public void Update() 
	{
		if(Globals.GetInstance().GetWorldPaused())
		{
			return;
		}

		if(_clip != null) 
		{
			age += RealTime.deltaTime;
			// A 2 s clip, for example, is pooled on the first unpaused frame where age reaches
			// 2.0; time spent paused is not counted.
			if(age >= _source.clip.length) 
			{
				Pool();
			}
		}
	}
	
	public void Pool() 
	{
		transform.parent = null;
		gameObject.SetActive(false);
		
		name = "Sound: (In Pool)";
		
		_clip = null;
		_source.clip = null;
		
		_source.priority = 128;
		
		if(_pool == null)
			_pool = new List<GameSound>();
		if(_poolParent == null) 
		{
			_poolParent = new GameObject("GameSound Pool");
			// Keeping the parent across scene loads keeps the pooled objects under it alive too.
			DontDestroyOnLoad(_poolParent);
		}
		
		gameObject.transform.parent = _poolParent.transform;
		Util.InitializeTransform(gameObject);
		
		_pool.Add(this);
	}
	
	public void Play(AudioClip clip) 
	{
		_clip = clip;
		_source.priority = 128;
		
		_source.clip = _clip;
		_source.Play();
		
		age = 0;
	}
	
	public static GameSound PlaySound(AudioClip clip) 
	{
		return PlaySound(clip, Vector3.zero);
	}

	public void SetPriority(int priority)
	{
		_source.priority = priority;
	}

	public void RandomizePitch(float range = 0.3f)
	{
		// Spreads pitch evenly around 1; the default range 0.3 gives a pitch between 0.85 and
		// 1.15.
		_source.pitch = 1.0f + UnityEngine.Random.Range (-range / 2.0f, range / 2.0f);
	}

	public void SetVolume(float new_volume)
	{
		_source.volume = new_volume;
	}

	public void RandomizePitch(float min, float max)
	{
		_source.pitch = UnityEngine.Random.Range (min, max);
	}
	
	public static GameSound PlaySound(AudioClip clip, Vector3 position) 
	{
		// A null clip returns null without touching the pool, so callers must check the result.
		if(clip == null)
			return null;
		
		GameSound sound = null;
		if(_pool != null && _pool.Count > 0) 
		{
			sound = _pool[_pool.Count - 1];
			_pool.RemoveAt(_pool.Count - 1);
		} 
		else 
		{
			GameObject go = new GameObject();
			sound = go.AddComponent<GameSound>();
		}
		
		sound.gameObject.SetActive(true);
		sound.name = "Sound: " + clip.name;
		sound.transform.parent = null;
		sound.transform.localScale = Vector3.one;
		sound.transform.localRotation = Quaternion.identity;
		// Indexing [0] requires the world mixer to have at least one group matching "World
		// Sounds".
		sound._source.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		
		sound.Play(clip);
		
		// Keeps the sound alive across scene loads so it can finish or be pooled by
		// OnLevelWasLoaded.
		DontDestroyOnLoad(sound);
		
		// Reset sound settings to default.
		sound._source.priority = 128;
		sound._source.volume = 1.0f;
		sound._source.pitch = 1.0f;
		sound._source.panStereo = 0.0f;
		sound._source.spatialBlend = 1.0f;
		sound._source.reverbZoneMix = 1.0f;
		sound._source.dopplerLevel = 0.0f;
		sound._source.spread = 0.0f;
		sound._source.rolloffMode = AudioRolloffMode.Logarithmic;
		sound._source.minDistance = 1.0f;
		sound._source.maxDistance = 500.0f;
		
		// The parent was cleared above, so this is a world position; the one-argument overload
		// passes the origin.
		sound.transform.position = position;
		
		return sound;
	}
}

/*
 * Plays one randomly chosen clip through the attached AudioSource, routed to the world sound
 * mixer's "World Sounds" group, then destroys itself once real time passing since playback exceeds
 * the clip's length. Playback restarts on Awake and again each time the pool hands the object out,
 * and age is reset to zero each time.
 */
using UnityEngine; 
using System.Collections.Generic; 
 
public class PointSound : DestroyingPoolable { 
	public float age; 
	 
	public List<AudioClip> sounds; 
	 
	protected AudioSource _source; 
	 
	public override void OnPooledInstantiate(PooledObject poolable_object) { 
		base.OnPooledInstantiate(poolable_object); 
		Initialize(); 
	} 
	 
	public void Initialize() { 
		age = 0.0f; 
		 
		_source = GetComponent<AudioSource>(); 
		 
		if (sounds != null && sounds.Count > 0) { 
			_source.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0]; 
			_source.clip = Util.GetRandom<AudioClip>(sounds); 
			_source.time = 0.0f; 
			_source.Play(); 
		} 
	} 
	 
	// Use this for initialization	 
	public void Awake () { 
		Initialize(); 
	} 
	 
	// Use this for initialization 
	public void Start () { 
		transform.parent = null; 
	} 
	 
	// Update is called once per frame 
	public void Update () { 
		age += RealTime.deltaTime; 
		 
		if (age > _source.clip.length) { 
			Destroy(); 
		} 
	} 
	 
}

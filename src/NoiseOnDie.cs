/*
 * When Die is called, makes an unattributed noise here and plays a random clip from sounds, or the
 * single sound if the list is empty, at a randomized pitch. It then disables this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class NoiseOnDie : MonoBehaviour
{
	public AudioClip sound;
	
	public List<AudioClip> sounds;
	
	protected bool _triggered;

	public float noiseRadius = 20;
	
	public float threshhold = 10;
	
	public float minPitch = 1;
	
	public float maxPitch = 1;
	
	public void Die()
	{
		if (!_triggered)
		{
			BaseEntity.MakeNoise(transform.position, noiseRadius, null);
			
			if (sounds.Count > 0)
				sound = Util.GetRandom(sounds);
			
			if (sound != null)
				GameSound.PlaySound(sound, transform.position).RandomizePitch(minPitch, maxPitch);
			
			enabled = false;
		}
	}
}

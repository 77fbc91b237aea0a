/*
 * On each collision, alerts entities within noiseRadius, credited to the OwnableRigidbody's owner.
 * It also flags danger within dangerRadius when that is positive, and plays the sound with a pitch
 * between minPitch and maxPitch.
 */
using UnityEngine;

public class NoiseOnCollision : CollisionAction
{
	public float dangerRadius = 0;
	
	public AudioClip sound;

	public float noiseRadius = 20;
	
	public float minPitch = 1;
	
	public float maxPitch = 1;
	
	public override void OnCollision(Collision collision)
	{
		if(noiseRadius > 0)
			BaseEntity.MakeNoise(transform.position, noiseRadius, GetComponent<OwnableRigidbody>().GetOwner());
		
		if(dangerRadius > 0)
			BaseEntity.NoticeDanger(transform.position, dangerRadius);

		if (sound != null)
			GameSound.PlaySound(sound, transform.position).RandomizePitch(minPitch, maxPitch);
	}
}

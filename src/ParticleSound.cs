/*
 * When this object's particles hit another object, plays a random clip at the collision point with
 * a random pitch and the set priority.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ParticleSound : MonoBehaviour {
	protected ParticleSystem part;
	protected ParticleCollisionEvent[] collisionEvents;
	public List<AudioClip> clips;
	public int priority = 255;
	public float pitchMinimum = 1;
	public float pitchMaximum = 1;

	public void Start () {
		part = GetComponent<ParticleSystem>();
		collisionEvents = new ParticleCollisionEvent[16];
	}

	public void OnParticleCollision(GameObject other) {
		if(clips.Count == 0) {return;}
		int col_size = part.GetSafeCollisionEventSize();
		// Grows the buffer to the safe size so GetCollisionEvents can fill it.
		if(collisionEvents.Length < col_size) {
			collisionEvents = new ParticleCollisionEvent[col_size];
		}
    	int numCollisionEvents = part.GetCollisionEvents(other, collisionEvents);
		int i = 0;
		// Only the first event's intersection is used, so each call plays one sound.
		Vector3 pos = collisionEvents[i].intersection;
		Component game_sound = (Component)GameSound.PlaySound(Util.GetRandom(clips),pos);
		AudioSource source = game_sound.GetComponent<AudioSource>();
		source.pitch = UnityEngine.Random.Range(pitchMinimum,pitchMaximum);
		source.priority = priority;
	}
}

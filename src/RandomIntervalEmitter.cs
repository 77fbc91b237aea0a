/*
 * Emits one particle at a random interval between min and max seconds, with the system's own
 * emission turned off. When an emission adds a particle and clips exist, it plays a random clip at
 * that particle's position with random pitch and the set priority.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class RandomIntervalEmitter : MonoBehaviour
{
	protected ParticleSystem _system;
	public float min;
	public float max;
	public int priority = 255;
	public float pitchMinimum = 1.0f;
	public float pitchMaximum = 1.0f;
	
	public List<AudioClip> clips;
	protected float _nextEmission;
	
	private void Start()
	{
		_system = GetComponent<ParticleSystem>();
		_system.emissionRate = 0;
		
		_nextEmission = Random.Range(min, max);
		StartCoroutine(HandleEmission());
	}
	
	public IEnumerator HandleEmission()
	{
		while (true)
		{
			yield return null;
			_nextEmission -= Time.deltaTime;
			
			if (_nextEmission <= 0)
			{
				int start = _system.particleCount;
				// Adding rather than resetting keeps the overshoot, so running 0.02 s past the
				// deadline shortens the next wait by 0.02 s.
				_nextEmission += Random.Range(min, max);
				_system.Emit(1);
				
				// A count that did not grow means Emit added nothing, so no sound plays.
				if (clips.Count > 0 && _system.particleCount > start)
				{
					ParticleSystem.Particle[] particles = new ParticleSystem.Particle[_system.particleCount];
					_system.GetParticles(particles);
					Vector3 particlePosition = particles[particles.Length - 1].position;
					AudioSource clip = GameSound.PlaySound(Util.GetRandom(clips), particlePosition).GetComponent<AudioSource>();
					clip.pitch = Random.Range(pitchMinimum, pitchMaximum);
					clip.priority = priority;
				}
			}
		}
	}
}

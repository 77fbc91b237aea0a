// Stand-in for the Unity engine (not Unity): particle systems, which keep their timing and emitted particles and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct ParticleCollisionEvent
	{
		public Vector3 intersection;
	}

	public class ParticleSystem : Component
	{
		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}
		}

		public struct Particle
		{
			public Vector3 position;
			public float remainingLifetime;
		}

		// Like Unity's, a view onto its system: setting it changes the system.
		public struct EmissionModule
		{
			private ParticleSystem _system;

			public EmissionModule(ParticleSystem system)
			{
				_system = system;
			}

			public bool enabled
			{
				get { return _system.enableEmission; }
				set { _system.enableEmission = value; }
			}

			public MinMaxCurve rate
			{
				get { return new MinMaxCurve(_system.emissionRate); }
				set { _system.emissionRate = value.constant; }
			}

			public int burstCount
			{
				get { return _system.burstCount; }
			}
		}

		protected static List<ParticleSystem> _playing = new List<ParticleSystem>();

		public float duration = 5f;
		public bool loop = true;
		public float startLifetime = 5f;
		public Color startColor = Color.white;
		public bool enableEmission = true;
		public float emissionRate = 10f;
		// The number of bursts set in the prefab; bursts are counted, not emitted.
		public int burstCount;
		public float time;
		[System.NonSerialized] protected bool _isPlaying;
		[System.NonSerialized] protected List<Particle> _particles = new List<Particle>();

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public bool isPlaying
		{
			get { return _isPlaying; }
		}

		public int particleCount
		{
			get { return _particles.Count; }
		}

		public void Play()
		{
			if (!_isPlaying)
			{
				time = 0f;
			}
			_isPlaying = true;
			Track();
		}

		public void Clear()
		{
			_particles.Clear();
		}

		public bool IsAlive()
		{
			return _isPlaying || _particles.Count > 0;
		}

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
			{
				Particle particle = new Particle();
				// Every particle starts at the system's position, unlike Unity, which places
				// particles by the emission shape.
				particle.position = transform.position;
				particle.remainingLifetime = startLifetime;
				_particles.Add(particle);
			}
			Track();
		}

		public int GetParticles(Particle[] particles)
		{
			int count = Mathf.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, count);
			return count;
		}

		public int GetSafeCollisionEventSize()
		{
			// Always 0 in this stub, unlike Unity, which returns the number of collision events
			// stored for the system.
			return 0;
		}

		// Particles collide with nothing here.
		public int GetCollisionEvents(GameObject go, ParticleCollisionEvent[] collisionEvents)
		{
			return 0;
		}

		protected void Track()
		{
			if (!_playing.Contains(this))
			{
				_playing.Add(this);
			}
		}

		// Run by EngineHost at the end of each frame: time and particle lifetimes move on.
		internal static void AdvanceAll(float deltaTime)
		{
			for (int i = _playing.Count - 1; i >= 0; i--)
			{
				ParticleSystem system = _playing[i];
				if (system == null)
				{
					_playing.RemoveAt(i);
					continue;
				}
				if (!system.gameObject.activeInHierarchy)
				{
					continue;
				}
				system.Advance(deltaTime);
				if (!system.IsAlive())
				{
					_playing.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// Only ages and removes particles; unlike Unity, a playing system spawns none from
		/// emissionRate and particles never move, so particles appear only through Emit.
		/// </summary>
		protected void Advance(float deltaTime)
		{
			for (int i = _particles.Count - 1; i >= 0; i--)
			{
				Particle particle = _particles[i];
				particle.remainingLifetime -= deltaTime;
				if (particle.remainingLifetime <= 0f)
				{
					_particles.RemoveAt(i);
				}
				else
				{
					_particles[i] = particle;
				}
			}
			if (_isPlaying)
			{
				time += deltaTime;
				if (time >= duration)
				{
					if (loop)
					{
						time -= duration;
					}
					else
					{
						time = duration;
						_isPlaying = false;
					}
				}
			}
		}

		internal static void ResetAll()
		{
			_playing.Clear();
		}
	}
}

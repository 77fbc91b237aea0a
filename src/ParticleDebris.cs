/*
 * Moves a debris object each frame under its velocity and gravity, bouncing off whatever a
 * linecast hits, and emits one particle from its own ParticleSystem every emitRate units
 * travelled. Start records which child systems had emission on, then calls Initialize to reset the
 * timers, the distance budget and a random velocity; pooled reuse calls Initialize again. Once
 * distance or time runs out, emission stops, and Destroy is called only when the child systems are
 * empty.
 */
using UnityEngine;

public class ParticleDebris : DestroyingPoolable  {
	public Vector3 velocity;
	protected Vector3 _velocity;
	public float speed;
	public float nextEmission = 1;
	public float emitRate = 1;
	public float maxTime;
	protected float _nextEmission;
	public Vector3 gravity = Vector3.zero;
	public float maxDistance = 10;
	protected float _maxDistance;
	public float bounceAmount = 1;
	protected float _maxTime;
	private ParticleSystem[] _particleSystems;
	private bool[] _emissionEnabled;
	public bool destroyed = false;
	public bool forceUpwardsVelocity = false;

	override public void OnPooledInstantiate (PooledObject poolable_object) {
		base.OnPooledInstantiate (poolable_object);
		Initialize();
	}
	
	/// <summary>
	/// Reads the arrays filled in Start, so Start must have run first.
	/// </summary>
	public void Initialize() {
		destroyed = false;
		_nextEmission = nextEmission;
		_maxTime = maxTime;
		_maxDistance = maxDistance;
		velocity = Random.onUnitSphere * speed;
		_velocity = velocity;
		// Only the working copy _velocity is forced upward; the public velocity keeps its sign.
		if(forceUpwardsVelocity) {
			_velocity.y = Mathf.Abs(_velocity.y);
		}
		// Emission is put back as it was at Start, since Update turns it off when the debris ends.
		for(int i = 0; i < _particleSystems.Length; i++) {
			ParticleSystem part = _particleSystems[i];
			part.Clear();
			part.time = 0;
			ParticleSystem.EmissionModule em = part.emission;
			em.enabled = _emissionEnabled[i];
		}
	}
	
	public void Start() {
		_particleSystems = GetComponentsInChildren<ParticleSystem>();
		_emissionEnabled = new bool[_particleSystems.Length];
		for(int i = 0; i < _particleSystems.Length; i++) {
			_emissionEnabled[i] = _particleSystems[i].emission.enabled;
		}
		Initialize();
	}
	
	public void Update() {
		if(!destroyed) {
			// The step uses the velocity from before gravity is added, so gravity first shows up
			// in the next frame's step.
			Vector3 move = _velocity * Time.deltaTime;
			Vector3 position = transform.position;
			
			_velocity += gravity * Time.deltaTime;
			
			RaycastHit hit;
			if(Physics.Linecast(transform.position, transform.position+move, out hit)) {
				// A hit shortens the step to the hit point; after reflecting, a bounceAmount of
				// 0.5 halves the speed.
				move = move.normalized * hit.distance;
				_velocity = Vector3.Reflect(_velocity,hit.normal);
				_velocity *= bounceAmount;
			}
			
			float distance = move.magnitude;
			float overall_distance = 0;
			while(distance > 0) {
				// Walks the step in pieces that end at each emission point: with _nextEmission
				// 0.3, emitRate 0.5 and a 1.0 step, it emits after 0.3 and 0.8 and leaves 0.3.
				float next = Mathf.Min(distance, _nextEmission);
				overall_distance += next;
				transform.position = position + (move.normalized*overall_distance);
				_nextEmission -= next;
				if(_nextEmission <= 0) {
					_nextEmission = emitRate;
					GetComponent<ParticleSystem>().Emit(1);
				}
				distance -= next;
				_maxDistance -= next;
			}
			
			if(_maxDistance <= 0) {
				destroyed = true;
			}
			
			// A maxTime of zero or less means no time limit.
			if(_maxTime > 0) {
				_maxTime -= Time.deltaTime;
				if(_maxTime <= 0) {
					destroyed = true;
				}
			}
			
			if(destroyed) {
				foreach(ParticleSystem part in _particleSystems) {
					ParticleSystem.EmissionModule em = part.emission;
					em.enabled = false;
				}
			}
		} else {
			// Returns early while any system still has particles, or has emission on and is either
			// alive or has no bursts.
			foreach(ParticleSystem part in _particleSystems) {
				if(part == null) {continue;}
				if(part.particleCount > 0) {return;}
				if(part.emission.enabled) { //loops can take time
					if(part.IsAlive() == false) {
						if(part.emission.burstCount != 0) {
							continue; //it's dead
						}
					}
					return;
				} 
			}
			Destroy();
		}
	}
}

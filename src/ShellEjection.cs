using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves an ejected shell casing by hand each frame. The shell spins, falls under a gravity vector,
/// and reflects off whatever a linecast hits, playing a bounce sound up to a set number of times.
/// It returns to the pool once its distance budget or optional lifetime runs out, or when a further
/// hit comes after the sound budget is used up. Initialize copies the public settings into working
/// fields and adds random spread. It runs from both Start and OnPooledInstantiate, so reused
/// instances begin fresh.
/// </summary>
public class ShellEjection : MonoBehaviour, IPoolable
{
	public Vector3 velocity;
	public Vector3 gravity = Vector3.zero;
	public Vector3 rotation;
	public float maxDistance = 10f;
	public float bounceAmount = 1f;
	public float maxTime = 0f;
	public int maxBouncesPlayed = 1;
	public List<AudioClip> bounceSounds;

	/// <summary>
	/// Working copies of the public settings, consumed during flight and refilled by Initialize.
	/// </summary>
	protected Vector3 _velocity;
	protected float _maxDistance = 10f;
	protected float _maxTime = 0f;
	protected int _maxBouncesPlayed = 1;
	public bool destroyed = false;

	public void Start()
	{
		Initialize();
	}

	public void Initialize()
	{
		this._velocity = this.velocity;
		// Random spread in the shell's own frame: 2 to 3 units per second sideways, 1 to 1.5
		// upward, and up to 0.15 either way along forward.
		this._velocity += transform.right * Random.Range(2f, 3f);
		this._velocity += transform.up * Random.Range(1.0f, 1.5f);
		this._velocity += transform.forward * Random.Range(-.15f, .15f);
		this._maxBouncesPlayed = maxBouncesPlayed;
		this._maxDistance = maxDistance;
		this._maxTime = maxTime;
		// Spin is re-randomized per axis between -300 and 300 degrees per second, which overwrites
		// the public rotation value.
		this.rotation.x = Random.Range(-300f, 300f);
		this.rotation.y = Random.Range(-300f, 300f);
		this.rotation.z = Random.Range(-300f, 300f);
	}

	public void OnPooledInstantiate(PooledObject pooled_object)
	{
		Initialize();
	}
	
	public void RegisterPoolable(PooledObject poolable_object)
	{
	}

	public void Update()
	{
		this.transform.Rotate(this.rotation*Time.deltaTime);
		// The step uses this frame's velocity before gravity is added, so gravity first affects
		// the next frame's step.
		Vector3 step_velocity = this._velocity * Time.deltaTime;
		Vector3 original_position = this.transform.position;
		this._velocity += gravity*Time.deltaTime;
		RaycastHit hit_info;
		if (Physics.Linecast(this.transform.position, this.transform.position + step_velocity, out hit_info))
		{
			// The step is cut short at the hit point, and velocity is mirrored about the surface
			// normal and scaled by bounceAmount. Example: a downward velocity of (0, -4, 0) on a
			// floor with bounceAmount 0.5 becomes (0, 2, 0).
			step_velocity = step_velocity.normalized * hit_info.distance;
			this._velocity = Vector3.Reflect(this._velocity, hit_info.normal);
			this._velocity *= bounceAmount;
			this.rotation *= bounceAmount;
			if (this._maxBouncesPlayed > 0)
			{
				// Only bounces with a speed of at least 0.5, that is a squared speed of 0.25, use
				// up a sound, so slow rattling plays nothing.
				if (this._velocity.sqrMagnitude >= 0.25f)
				{
					this._maxBouncesPlayed--;
					GameSound sound = GameSound.PlaySound(Util.GetRandom(this.bounceSounds));
					sound.transform.position = this.transform.position;
					sound.RandomizePitch();
					sound.SetVolume(0.25f);
					sound.SetPriority(255);
				}
			}
			else
			{
				// A hit after all bounce sounds are used up sends the shell back to the pool.
				PoolManager.GetInstance().DestroyOrPool(this.gameObject);
			}
		}
		float step_magnitude = step_velocity.magnitude;
		Vector3 step_direction = step_velocity.normalized;
		float total_distance = 0f;
		// The whole step is covered in one pass, and its length is subtracted from the remaining
		// distance.
		while (step_magnitude > 0f)
		{
			float move_distance = step_magnitude;
			total_distance += move_distance;
			this.transform.position = original_position + step_direction*total_distance;
			step_magnitude -= move_distance;
			this._maxDistance -= move_distance;
		}
		if (_maxDistance <= 0)
		{
			PoolManager.GetInstance().DestroyOrPool(this.gameObject);
			return;
		}
		// A maxTime of zero or less means the shell has no time limit.
		if (_maxTime > 0)
		{
			_maxTime -= Time.deltaTime;
			if (_maxTime <= 0)
			{
				PoolManager.GetInstance().DestroyOrPool(this.gameObject);
				return;
			}
		}
	}
}

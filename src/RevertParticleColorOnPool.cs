/*
 * Records the particle system's start colour when registered with the pool and writes it back on
 * each pooled instantiate.
 */
using UnityEngine;

public class RevertParticleColorOnPool : MonoBehaviour, IPoolable
{
	protected Color _color;
	protected ParticleSystem _system;
	
	public void OnPooledInstantiate(PooledObject poolable_object)
	{
		// Stays unset until RegisterPoolable runs, so nothing is restored before then.
		if (_system != null)
			_system.startColor = _color;
	}
	
	public void RegisterPoolable(PooledObject poolable_object)
	{
		_system = GetComponent<ParticleSystem>();
		if (_system != null)
		{
			_color = _system.startColor;
		}
	}
}

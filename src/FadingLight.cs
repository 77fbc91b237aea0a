/*
 * Shrinks a light's range by decayAmount units per second and turns this component off once the
 * range reaches zero. When the pool hands the object out again, the range goes back to the value
 * saved in Start and the fade starts over.
 */
using UnityEngine;

public class FadingLight : MonoBehaviour, IPoolable
{
	protected Light _light;

	protected float _startRange;
	public float decayAmount = 10f;

	void Start () {
		_light = GetComponent<Light>();
		_startRange = _light.range;
	}

	void Update () {
		_light.range -= Time.deltaTime * decayAmount;
		if(_light.range <= 0) {
			enabled = false;
		}
	}

	public void OnPooledInstantiate(PooledObject poolable_object)
	{
		_light.range = _startRange;
		enabled = true;
	}

	public void RegisterPoolable(PooledObject poolable_object) {
	}
}

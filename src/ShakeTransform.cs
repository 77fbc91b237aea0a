using UnityEngine;

/// <summary>
/// Jitters a target's local position randomly around its starting position while amplitude is
/// positive. It snaps the target back when amplitude returns to zero or the component is disabled.
/// </summary>
public class ShakeTransform : MonoBehaviour
{
	public float amplitude = 0f;
	public GameObject target;
	
	protected Vector3 _startingPosition;
	protected bool _shaking = false;
	
	void Start ()
	{
		// The local position captured here is the rest position that every jitter and every reset
		// works from.
		_startingPosition = target.transform.localPosition;
	}
	
	void Update ()
	{
		if (amplitude > 0f)
		{
			_shaking = true;
			if (Time.timeScale > 0.001f) // don't jiggle at pause
			{
				// Each frame picks a new offset within a sphere of radius amplitude, so amplitude
				// 0.1 keeps the target within 0.1 units of rest.
				target.transform.localPosition = _startingPosition + Random.insideUnitSphere*amplitude;
			}
		}
		
		else if (_shaking && amplitude == 0)
		{
			target.transform.localPosition = _startingPosition;
			_shaking = false;
		}
	}
	
	public void OnDisable()
	{
		target.transform.localPosition = _startingPosition;
		_shaking = false;
	}
}

using UnityEngine;

/// <summary>
/// Base of the visible trail of a shot, from the weapon to where it ended. Tracers come from the
/// pool, so Initialize runs again on every reuse.
/// </summary>
public class Tracer : MonoBehaviour
{
	protected Vector3 _start;
	protected Vector3 _end;
	protected LineRenderer _lineRenderer;

	public virtual void Initialize(Vector3 start, Vector3 end)
	{
		_start = start;
		_end = end;
		_lineRenderer = GetComponent<LineRenderer>();
	}

	public virtual void Update(){}
}

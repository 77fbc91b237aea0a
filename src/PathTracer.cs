/*
 * Caches the LineRenderer on Awake, alongside a target, a point count and a last position.
 */
using UnityEngine;

public class PathTracer : MonoBehaviour {
	public GameObject target;
	public int points = 10;
	protected LineRenderer _lineRenderer;
	public Vector3 lastPosition;
	
	public void Awake () {
		_lineRenderer = GetComponent<LineRenderer>();
	}
	
	public void Update () {
	}
}

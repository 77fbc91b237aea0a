/*
 * Each frame casts a ray forward against the bulletLayerMask layers and sets the line's second
 * point to the hit distance, or to detectionDistance when nothing is hit.
 */
using UnityEngine;

public class RaycastLineRenderer : MonoBehaviour
{
	protected LineRenderer _lineRenderer;
	public float detectionDistance = 100.0f;
	
	public void Awake()
	{
		_lineRenderer = GetComponent<LineRenderer>();
	}
	
	public void Update()
	{
		RaycastHit hit;
		bool hitResult = Physics.Raycast(_lineRenderer.gameObject.transform.position, transform.forward, out hit, detectionDistance, (int)Globals.GetInstance().bulletLayerMask);
		if (hitResult)
		{
			_lineRenderer.SetPosition(1, Vector3.forward * hit.distance);
		}
		else
		{
			_lineRenderer.SetPosition(1, Vector3.forward * detectionDistance);
		}
	}
}

/*
 * Draws a scene gizmo for a cover point: a grey sphere of radius 0.5 and a 1.75-unit line along
 * its forward direction.
 */
using UnityEngine;
public class Cover : MonoBehaviour {
	public void OnDrawGizmos() {
		Gizmos.color = Color.gray;
		Gizmos.DrawSphere(transform.position, 0.5f);
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * 1.75f);
	}
}

/*
 * A floor decoration whose rectangle, in local XZ, gives four corners and a center in world space.
 * In procedurally generated levels, Start casts a short ray down from each of these five points
 * and destroys the object if any ray misses validMask.
 */
using UnityEngine;
using System.Collections.Generic;

public class FloorDecoration : MonoBehaviour {

	public Rect edges;

	public LayerMask validMask;

	public Vector3 GetCenterInWorld() {
		// The rect's y maps to local z, so edges (0,0,2,1) put the center at local (1,0,0.5).
		return transform.TransformPoint(new Vector3(edges.center.x, 0.0f, edges.center.y));
	}

	public Vector3[] GetCornersInWorld() {
		Vector3[] list = new Vector3[4];
		list[0] = transform.TransformPoint (new Vector3(edges.xMin, 0.0f, edges.yMin));
		list[1] = transform.TransformPoint (new Vector3(edges.xMax, 0.0f, edges.yMin));
		list[2] = transform.TransformPoint (new Vector3(edges.xMax, 0.0f, edges.yMax));
		list[3] = transform.TransformPoint (new Vector3(edges.xMin, 0.0f, edges.yMax));

		return list;
	}

	private void Start() {
		if (Globals.GetInstance ().GetDungeon () == null) {
			return;
		}

		if (!Globals.GetInstance().GetDungeon().GetLevelType().IsProcedurallyGenerated()) {
			// if the level isnt procedurally generated, we dont need to do this (only the corners offer any real checking).
			return;
		}

		List<Vector3> rays = new List<Vector3> ();
		rays.AddRange (GetCornersInWorld ());
		rays.Add (GetCenterInWorld ());

		foreach (Vector3 ray in rays) {
			// The 0.025 reach means every point must sit almost on valid floor.
			if (!Physics.Raycast (ray, -transform.up, 0.025f, validMask)) {
				// kill self!
				Destroy(gameObject);
				return;
			}
		}
	}

	public void OnDrawGizmosSelected() {
		Vector3[] corners = GetCornersInWorld ();

		Gizmos.DrawLine (corners [0], corners [1]);
		Gizmos.DrawLine (corners [1], corners [2]);
		Gizmos.DrawLine (corners [2], corners [3]);
		Gizmos.DrawLine (corners [3], corners [0]);
	}
}

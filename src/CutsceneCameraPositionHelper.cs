/*
 * Stores a field of view for this spot and draws its forward direction as a 100-unit ray when
 * selected. Any Camera on the object is disabled and destroyed on Awake.
 */
using UnityEngine;

public class CutsceneCameraPositionHelper : MonoBehaviour {
	public float fieldOfView = 50.0f;

	public void OnDrawGizmosSelected() {
		Gizmos.DrawRay(base.transform.position, base.transform.forward * 100.0f);
	}

	public void Awake() {
		if (base.GetComponent<Camera>() != null) {
			base.GetComponent<Camera>().enabled = false;

			GameObject.Destroy(base.GetComponent<Camera>());
		}
	}
}

/*
 * Each LateUpdate copies targetCamera's field of view onto this object's Camera, keeping the two
 * in step.
 */
using UnityEngine;

public class CopyCameraProperties : MonoBehaviour {
	public Camera targetCamera;

	public void LateUpdate() {
		GetComponent<Camera>().fieldOfView = targetCamera.fieldOfView;
	}
}

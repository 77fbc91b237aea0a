/*
 * Each frame, copies the main camera's position, rotation and optionally its field of view onto
 * this object, according to the three flags.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviour {
    public bool position = true;
    public bool rotation = true;
    public bool fieldOfView = false;
    /// <summary>
    /// Keeps values that were serialized under the old field name "camera".
    /// </summary>
    [UnityEngine.Serialization.FormerlySerializedAsAttribute("camera")]
    public Camera targetCamera;

    /// <summary>
    /// LateUpdate runs after Update, so the copy sees this frame's camera movement.
    /// </summary>
    public void LateUpdate() {
        if (Camera.main != null) {
            if (position) {
                transform.position = Camera.main.transform.position;
            }
            if (rotation) {
                transform.rotation = Camera.main.transform.rotation;
            }
            if (fieldOfView && targetCamera != null) {
                targetCamera.fieldOfView = Camera.main.fieldOfView;
            }
        }
    }
}

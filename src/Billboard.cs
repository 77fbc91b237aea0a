/*
 * Copies the main camera's rotation after each frame's updates so the object faces the view.
 */
using UnityEngine;

public class Billboard : MonoBehaviour {
    public Billboard() {
    }

    public void LateUpdate() {
      if (Camera.main != null) {
        this.transform.rotation = Camera.main.transform.rotation;
      }
    }
}

/*
 * Swings every child of this object about its local x axis on a sine wave each frame.
 */
using UnityEngine;

public class HangingWires : MonoBehaviour {
    private void Update() {
        foreach (Transform child in base.transform) {
            // The amplitude ranges from 5 to 10 degrees depending on position, and the period is
            // 30 divided by the amplitude: 10 degrees gives 3 s, 5 degrees gives 6 s. Position is
            // also added to the phase, so wires in different places are out of step.
            float amplitude = 7.5f + (Mathf.Sin((base.transform.position.x * 0.25f) + (base.transform.position.y * 0.3f)) * 2.5f);
            float period = 3f * (10f / amplitude);
            Vector3 eulerAngles = child.localRotation.eulerAngles;
            eulerAngles.x = Mathf.Sin(((Time.time + base.transform.position.x) + (base.transform.position.z * 0.5f)) * ((360f / period) * Mathf.Deg2Rad)) * amplitude;
            child.localRotation = Quaternion.Euler(eulerAngles);
        }
    }
}

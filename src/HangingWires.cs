using UnityEngine;

/// <summary>
/// Sways each child around its local x axis with a period and amplitude picked from the parent's
/// position.
/// </summary>
public class HangingWires : MonoBehaviour {
    private void Update() {
        float num = 0f;
        foreach (Transform transform in base.transform) {
            // Amplitude is 7.5 ± 2.5 degrees, between 5 and 10, the same for all children of one
            // parent.
            float num2 = 7.5f + (Mathf.Sin((base.transform.position.x * 0.25f) + (base.transform.position.y * 0.3f)) * 2.5f);
            // Period is 30 / amplitude seconds: 10 degrees gives 3 seconds, 5 gives 6, so wider
            // swings are faster.
            num = 3f * (10f / num2);
            Vector3 eulerAngles = transform.transform.localRotation.eulerAngles;
            // Adding position to time offsets the phase so neighbouring wires don't swing in step.
            eulerAngles.x = Mathf.Sin(((Time.time + base.transform.position.x) + (base.transform.position.z * 0.5f)) * ((360f / num) * 0.017453292f)) * num2;
            transform.transform.localRotation = Quaternion.Euler(eulerAngles);
        }
    }
}

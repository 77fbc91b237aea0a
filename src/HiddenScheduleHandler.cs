/*
 * Runs the target NPC's schedule every frame while that NPC is inactive. It removes itself once
 * the NPC becomes active or the target is gone.
 */
using System;
using UnityEngine;

public class HiddenScheduleHandler : MonoBehaviour {
    public NPC target;

    private void Update() {
        if (this.target != null) {
            if (this.target.gameObject.activeSelf) {
                // Disabled as well as destroyed, because Destroy only takes effect at the end of
                // the frame.
                base.enabled = false;
                UnityEngine.Object.Destroy(base.gameObject);
            } else {
                this.target.HandleSchedule();
            }
        } else {
            base.enabled = false;
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }
}

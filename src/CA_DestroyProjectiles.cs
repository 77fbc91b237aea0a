/*
 * Destroys every active WeaponProjectile found in the scene, then completes immediately.
 */
using UnityEngine;

public class CA_DestroyProjectiles : CutsceneAction {
	public override void Activate() {
		foreach (WeaponProjectile proj in Object.FindObjectsOfType<WeaponProjectile>()) {
			Object.Destroy(proj.gameObject);
		}

		this.Complete();
	}
}

/*
 * Pushes the resolved character with a fixed force, then completes immediately.
 */
using UnityEngine;

public class CA_AddForce : BaseCharacterCutsceneAction {
	public Vector3 force;

	public override void Activate() {
		base.Activate();

		this.character.ApplyForce(this.force, null, null);

		this.Complete();
	}
}

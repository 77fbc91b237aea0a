/*
 * Asks Globals to advance time by amount, then completes immediately.
 */
using UnityEngine;

public class CA_AdvanceTime : CutsceneAction {
	public float amount;

	public override void Activate() {
		Globals.GetInstance().AdvanceTime(this.amount);

		this.Complete();
	}
}

/*
 * Posts the text as a HUD combat message, then completes immediately.
 */
using UnityEngine;

public class CA_CombatMessage : CutsceneAction {
	public string text;

	public override void Activate() {
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage(this.text);

		this.Complete();
	}
}

using UnityEngine;


public class CA_ChangeLevel : CutsceneAction {
	public string level;
	public bool refreshPlayer = false;

	public override void Activate() {
		// Completes before loading, since the cutscene is stopped and the scene replaced right
		// after.
		this.Complete();

		// Always restarts the level counter at 1.
		Globals.GetInstance().level = 1;

		if (this.refreshPlayer) {
			// Player's max HP may have changed from being buzzed up or down, so remove those buzzes
			Globals.GetInstance().GetPlayer().RemoveAllBuzzes();
			Globals.GetInstance().GetPlayer().currentHP = Globals.GetInstance().GetPlayer().GetMaxHP();
		}
		
		Globals.GetInstance().cutscene.Stop();
		
		Globals.GetInstance().LoadLevel(this.level);
	}
}

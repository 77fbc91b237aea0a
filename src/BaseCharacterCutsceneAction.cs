/*
 * Base for cutscene actions that act on a character. Activation resolves the character, optionally
 * as the player, and adds the action to its list. Deactivation removes the action before the base
 * deactivation runs.
 */
using UnityEngine;

public class BaseCharacterCutsceneAction : CutsceneAction {
	public bool setCharacterToPlayer = false;
	public BaseCharacter character;

	public override void Deactivate() {
		if (this.character != null) {
			this.character.characterCutsceneActions.Remove(this);
		}

		base.Deactivate();
	}

	public override void Activate() {
		if (this.setCharacterToPlayer) {
			this.character = Globals.GetInstance().GetPlayer();
		}
		
		// The stored reference is replaced by whatever Globals resolves it to.
		this.character = Globals.GetInstance().GetCharacter(this.character);
		
		this.character.characterCutsceneActions.Add(this);
	}
}

/*
 * An interactable flask that grants a random Buzz buff. OnInteract asks the dungeon for a buff
 * using a value fixed at Start. It reports an empty flask when no buff comes back or the buff's
 * stacks are maxed, and otherwise opens a confirm popup. Accepting calls GrantBuzz, which hides
 * the flask, adds the buff, and then runs FinalizeDrink, after a cutscene if one is set.
 * FinalizeDrink shows the result and destroys the flask.
 */
using UnityEngine;

public class Flask : MonoBehaviour,Interactable {
	public AudioClip useSound;
	public Cutscene useCutscene;

	protected float _randomValue;

	public bool IsInteractable(Player player) {
		return true;
	}

	public void Start() {
		if (Globals.GetInstance ().IsInfiniteCooler()) {
			// In infinite mode the value is drawn once, so repeated interactions request the same
			// buff; otherwise -1 is passed.
			_randomValue = Globals.GetInstance ().GetDungeonRandom().value;
		} else {
			_randomValue = -1.0f;
		}
	}
	
	public virtual string GetInteractText(Player player) {
		return "Drink\nUnmarked Flask";
	}
	
	public void OnInteract(Player player) {
		BaseBuff buff = null;
		buff = Globals.GetInstance().GetDungeon().GetLevelBuzz(player, _randomValue);
		
		// A maxStacks of 0 or less means no cap; with maxStacks 3 and a player level of 3, the
		// flask counts as empty.
		if (buff == null || (buff.maxStacks > 0 && player.GetBuffLevel(buff) >= buff.maxStacks)) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Flask is empty.");
			return;
		}
		
		PopupManager popup = Globals.GetInstance().popup;
		popup.BeginPopup("Drink?");

		popup.AddWidget<PopupLabel>(string.Empty)
				.SetLabel("Are you sure you want to drink this unmarked flask?");
		popup.AddWidget<PopupSpacer>(string.Empty);
		popup.AddWidget<PopupLabel>(string.Empty)
			.SetLabel("You will be granted a random Buzz.");
		popup.AddWidget<PopupSpacer>(string.Empty);
		popup.AddWidget<PopupButton>(string.Empty)
			.SetAlignment(TextAnchor.LowerRight)
				.SetHotkey("Accept").SetLabel("Yes!").AddCallback(
				delegate(PopupButton button) {
			// The buff was chosen before the popup opened, so Yes grants that same buff.
			GrantBuzz(player,buff);
		});
		popup.AddWidget<PopupButton>(string.Empty)
			.SetAlignment(TextAnchor.LowerRight)
				.SetHotkey("Cancel").SetLabel("No").AddCallback(
				delegate(PopupButton button) {
			popup.ClosePopup();
		});
		popup.EndPopup();
	}
	
	public void GrantBuzz(Player player, BaseBuff buff) {
		PopupManager popup = Globals.GetInstance().popup;
		popup.ClosePopup();
		
		// Hidden at once so it cannot be used again during the cutscene; it is destroyed only in
		// FinalizeDrink.
		gameObject.SetActive(false);
		
		player.AddBuff(buff);

		if (useCutscene != null) {
			Cutscene cs = Globals.GetInstance().cutscene.LoadCutscene(useCutscene);
			Globals.GetInstance().cutscene.Play();
			
			cs.onComplete += delegate() {
				FinalizeDrink(player, buff);
			};
		} else {
			FinalizeDrink(player,buff);
		}
	}
	
	public void FinalizeDrink(Player player, BaseBuff buff) {
		// Read after AddBuff, so the level already includes this drink.
		int level = player.GetBuffLevel (buff);

		Globals.GetInstance().PlayGlobalSound(useSound, "buzz");
		
		// tell the player
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You drank " + buff.buffName + "!");

		// popup
		PopupManager popup = Globals.GetInstance().popup;
		popup.BeginPopup("Buzzed");
		popup.AddWidget<PopupLabel>(string.Empty)
			.SetLabel("You gained a new Buzz:");
		popup.AddWidget<PopupSpacer>(string.Empty);
		popup.AddWidget<PopupLabel>(string.Empty)
			.SetLabel(buff.buffName);
		if (buff.buffFlavorText != string.Empty) {
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupLabel>(string.Empty)
				.SetLabel("\"<i>"+buff.buffFlavorText+"</i>\"");
			popup.AddWidget<PopupSpacer>(string.Empty);
		}
		popup.AddWidget<PopupLabel>(string.Empty)
			.SetLabel(buff.buffDescription);
		popup.AddWidget<PopupSpacer>(string.Empty);
		
		// With maxStacks 3, level 3 shows the max message and level 2 shows "level 2 of 3"; with
		// no cap only the level is shown, and level 0 adds no line.
		if (level >= buff.maxStacks && buff.maxStacks > 0) {
			popup.AddWidget<PopupLabel>(string.Empty)
				.SetLabel("You've reached the max level for this drink.");
		} else if (level > 0) {
			if (buff.maxStacks > 0) {
				popup
					.AddWidget<PopupLabel>(string.Empty)
						.SetLabel("You are at level "+level+" of "+buff.maxStacks+" for this drink.");
			} else {
				popup
					.AddWidget<PopupLabel>(string.Empty)
						.SetLabel("You are at level "+level+" for this drink.");
			}
		}
		popup.AddWidget<PopupSpacer>(string.Empty);
		popup.AddWidget<PopupButton>(string.Empty)
			.SetAlignment(TextAnchor.LowerRight)
				.SetHotkey("Accept").SetLabel("Close").AddCallback(
				delegate(PopupButton button) {
			popup.ClosePopup();
		});
		popup.EndPopup();
		
		Destroy (gameObject);
	}
	
	public void OnTarget(Player player) {
		
	}
}

/*
 * Lets the player talk to the NPC on the same object. IsInteractable decides whether an
 * interaction is available. OnInteract starts the combat topic while the player targets enemies,
 * otherwise the normal topic, otherwise a bark from an idle NPCBarker. StopLooking, once
 * subscribed to the conversation end, detaches itself and restores the NPC's gaze.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using HutongGames.PlayMaker;
using Pathfinding;

public class NPCInteractor : MonoBehaviour, Interactable {
	protected NPC _character;

    public Topic topic;
	public Topic combatTopic;
	public string interactText = "Talk to";

    public bool requireFacing = true;
	
	protected GameObject _lookTarget;
	
	public void Awake() {
		this._character = this.GetComponent<NPC>();
	}

	public string GetInteractText(Player player) {
		return this.interactText + "\n" + this._character.characterName;
	}

	public bool IsInteractable(Player player) {
		// Aggro toward the player, being airborne, or not facing the player (when requireFacing is
		// set) each block interaction.
		if(this._character.GetAggroValue(player) > 0) return false;
		if(!this._character.IsGrounded()) return false;
		if(!this._character.IsFacing(player) && requireFacing) return false;
		// In any combat, only a combat topic makes the NPC interactable.
		if(player.targetingEnemies > 0 || this._character.IsInCombat() || this._character.GetAggroValue(player) > 0) {
			if(this.combatTopic != null) {
				return true;
			}
		} else {
			if(this.topic != null) {
				return true;
			}
			NPCBarker barker = this.GetComponent<NPCBarker>();
			if(barker != null && !barker.IsActive()) {
				return true;
			}
		}

		return false;
	}

	public void OnInteract(Player player) {
		if(player.targetingEnemies > 0) {
			if(this.combatTopic != null) {
				Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(this.combatTopic, this._character, player);
			}
		} else if(this.topic != null) {
            Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(this.topic, this._character, player);
		} else {
			NPCBarker barker = this.GetComponent<NPCBarker>();
			if(barker != null && !barker.IsActive()) {
				barker.Bark();
			}
		}
	}

	public void StopLooking() {
		Globals.GetInstance().GetDungeon().conversationTopicHandler.onConversationEnd -= StopLooking;
		if(this._character.characterModel != null) {
			// The NPC returns to a stored look target if one is set, clearing it after use;
			// otherwise it stops looking.
			if(this._lookTarget == null) {
				this._character.characterModel.StopLooking();
			} else {
				this._character.characterModel.StartLooking(this._lookTarget, 3);
				this._lookTarget = null;
			}
		}
	}

    public void OnTarget(Player player) { }
}

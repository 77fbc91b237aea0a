/*
 * Shows an upgrade's name and description and lets the player choose it once, through two popups:
 * a description with Select, then a warning with Yes. OnInteract lets the player reach those
 * popups only when the global key grantedKeys[0] is absent and the player holds
 * "can_select_house_upgrade". Grant then consumes that player key, adds every granted key
 * globally, hides this object and starts either the scripted topic or the cutscene.
 */
using System.Collections.Generic;
using UnityEngine;

public class HouseUpgradeInteractor : MonoBehaviour, Interactable
{
	/// <summary>
	/// Must hold at least one entry, because OnInteract indexes [0] as the marker that an upgrade
	/// was already taken.
	/// </summary>
	public List<string> grantedKeys;
	public Cutscene cutscene;
	public Topic scriptedSequence;
	public Renderer upgradeStandIn;

	[TextArea(3, 10)]
	public string upgradeDescription = string.Empty;
	public string upgradeName = string.Empty;

	public string GetInteractText(Player player)
	{
		return "Inspect\n" + upgradeName;
	}

	public bool IsInteractable(Player player)
	{
		return true;
	}

	public void OnInteract(Player player)
	{
		// Uses the global key store, so a choice made at any instance whose grantedKeys[0] is this
		// same key blocks this one too.
		if (Globals.GetInstance().HasKey(grantedKeys[0]))
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You've already selected a Nation Foundation Kit.");
		}
		else if (!player.HasKey("can_select_house_upgrade"))
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You must first activate the Serpent Protocol.");
		}
		else
		{
			HUD hud = Globals.GetInstance().GetDungeon().hud;
			PopupManager popup = Globals.GetInstance().popup;
			// Closing an open popup first lets this popup replace whatever is showing.
			if (popup.IsActive())
			{
				popup.ClosePopup();
			}
			popup.BeginPopup(upgradeName);
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel(upgradeDescription);
			popup.AddWidget<PopupSpacer>(string.Empty);
			// Select only moves on to Confirm's second popup; no key changes until Yes is pressed
			// there.
			popup.AddWidget<PopupButton>(string.Empty).SetLabel("Select").AddCallback(delegate(PopupButton button)
			{
				popup.ClosePopup();
				Confirm(player);
			});
			popup.AddWidget<PopupButton>(string.Empty).SetLabel("Cancel").SetHotkey("Cancel")
				.AddCallback(delegate(PopupButton button)
				{
					popup.ClosePopup();
				});
			popup.EndPopup();
		}
	}

	/// <summary>
	/// Builds the warning popup; its Yes button runs Grant and its No button just closes the popup.
	/// </summary>
	public void Confirm(Player player)
	{
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		PopupManager popup = Globals.GetInstance().popup;
		if (popup.IsActive())
		{
			popup.ClosePopup();
		}
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
		popup.BeginPopup(upgradeName);
		popup.AddWidget<PopupLabel>(string.Empty).SetLabel("Selecting this upgrade will permanently lock you out of the other upgrades.\n\nAre you sure you want to select this upgrade?");
		popup.AddWidget<PopupSpacer>(string.Empty);
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("Yes").AddCallback(delegate(PopupButton button)
		{
			popup.ClosePopup();
			Grant(player);
		});
		popup.AddWidget<PopupButton>(string.Empty).SetLabel("No").SetHotkey("Cancel").AddCallback(delegate(PopupButton button)
		{
			popup.ClosePopup();
		});
		popup.EndPopup();
	}

	public void Grant(Player player)
	{
		// Every interactor of this class checks this player key, so removing it makes the others
		// fail the second gate in OnInteract.
		player.RemoveKey("can_select_house_upgrade");
		Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You've selected " + upgradeName + "!");
		foreach (string grantedKey in grantedKeys)
		{
			Globals.GetInstance().AddKey(grantedKey);
		}
		// Reads the child renderer before the object is deactivated, because
		// GetComponentInChildren skips inactive objects by default and would return null
		// afterwards.
		upgradeStandIn.material = GetComponentInChildren<Renderer>().material;
		gameObject.SetActive(false);
		Dungeon.isInControlledScene = false;
		// A scripted topic wins over the cutscene; the cutscene is loaded and played only when
		// scriptedSequence is null.
		if (scriptedSequence != null)
		{
			Globals.GetInstance().GetDungeon().scriptedSequenceTopicHandler.SetTopic(scriptedSequence);
			return;
		}
		Globals.GetInstance().cutscene.LoadCutscene(cutscene);
		Globals.GetInstance().cutscene.Play();
	}

	public void OnTarget(Player player)
	{
	}
}

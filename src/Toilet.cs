using UnityEngine;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// World interactable for removing hangover buffs.
/// </summary>
public class Toilet : Saveable, Interactable {
	public int useCount;
	/// <summary>
	/// A value of -1 means never used, so the first use is always ready.
	/// </summary>
	protected double _lastUseTime = -1;
	/// <summary>
	/// The time is in world-time units. The default of 3600 must pass before the fixture works
	/// again.
	/// </summary>
	public float refillTime = 3600;
	
	public void Awake()
	{
	}
	
	public override SaveableData CreateSaveableData()
	{
		return new ToiletSaveData();
	}

	public string GetInteractText(Player player)
	{
		return "Interact\nExcremator Throne";
	}
	
	public bool IsInteractable(Player player)
	{
		return true;
	}
	
	public bool IsReady()
	{
		if(_lastUseTime < 0 || (Globals.GetInstance().worldTime > (_lastUseTime + refillTime)))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Checks readiness and whether any Hangover is present before offering the purge popup.
	/// </summary>
	public void OnInteract(Player player) {
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		PopupManager popupManager = Globals.GetInstance().popup;
		if (popupManager.IsActive()) {
			// Any open popup is closed first so this one replaces it.
			popupManager.ClosePopup();
		}

		// Does the player have any Hangovers
		bool hasHangover = false;
		foreach (BaseBuff buff in player.GetBuffs().Keys) {
			if (buff.buffType == BaseBuff.BuffType.Hangover) {
				hasHangover = true;
				break;
			}
		}

		// A refilling tank takes priority over having no Hangover, so that is the message shown.
		if (!IsReady()) {
			// The tank is still refilling.
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("The Excremator Throne tank is refilling...");
			return;
		} else if (!hasHangover) {
			// Nothing to purge.
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage("You have no Hangovers to purge.");
			return;
		}

		// Build a popup offering to purge a random Hangover.
		popupManager.BeginPopup("Excremator Throne");
		popupManager
			.AddWidget<PopupButton>(string.Empty)
				.SetLabel("Purge a Hangover")
				.AddCallback(delegate(PopupButton button)
				{
					RemoveHangover(player);
					popupManager.ClosePopup();
					return;
				});
		popupManager
			.AddWidget<PopupButton>(string.Empty)
				.SetLabel("Cancel")
				.SetHotkey("Cancel")
				.AddCallback(delegate(PopupButton button) {
					popupManager.ClosePopup();
					return;
				});
		popupManager.EndPopup();
	}
	
	public void RemoveHangover(Player player)
	{
		// The refill timer restarts when the purge is confirmed, not when the popup opens.
		_lastUseTime = Globals.GetInstance().worldTime;
		if(GetComponent<AudioSource>() != null)
		{
			GetComponent<AudioSource>().Play();
		}

		// Populate a list with current player hangovers.
		List<BaseBuff> hangoversAvailable = new List<BaseBuff>();
		foreach(BaseBuff key in player.GetBuffs().Keys) {
			if (key.buffType == BaseBuff.BuffType.Hangover) {
				hangoversAvailable.Add(key);
			}
		}
		
		// Send the player and randomly selected hangover to be removed.
		RemoveBuff(Util.GetRandom(hangoversAvailable), player);
	}
	
	// Remove the hangover buff and notify the player what we did.
	public void RemoveBuff(BaseBuff removed_buff, Player player) {
		// The message reports whether levels of the buff remain after one removal.
		player.RemoveBuff(removed_buff);
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");

		// If player still has levels of this hangover
		if (player.GetBuffLevel(removed_buff) > 0) {
			// Only one level of hangover was removed.
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage ("Purged one level of " + removed_buff.buffName + ".");
		} else {
			// All of the hangover was removed.
			Globals.GetInstance().GetDungeon().hud.AddCombatMessage ("Purged " + removed_buff.buffName + ".");
		}
		useCount++;
	}
	
	public void OnTarget(Player player)
	{
	}
	
	public class ToiletSaveData : SaveableData
	{
		public int useCount;
		public double lastUseTime = -1;

		public override void SerializeData(Saveable saveable)
		{
			base.SerializeData(saveable);
			Toilet instance = saveable as Toilet;
			// The use time is saved so that refilling carries across save and load.
			lastUseTime = instance._lastUseTime;
			useCount = instance.useCount;
		}

		public override void DeserializeData(Saveable saveable)
		{
			base.DeserializeData(saveable);
			// Data from any other saveable type is ignored.
			if(saveable is Toilet == false)
			{
				return;
			}
			Toilet instance = saveable as Toilet;
			instance._lastUseTime = lastUseTime;
			instance.useCount = useCount;
		}
	}
} 

/*
 * Lets the player hand over one item that passes a check, then moves the dialogue to one of two
 * topics. Activate opens the item-select menu, installs CheckItem as its filter and subscribes to
 * its click and close events. A valid click removes the item, sets both flags and deactivates the
 * menu. OnLootMenuClosed unsubscribes and finalizes, and Think then picks tradeTopic if an item
 * was taken, or noTradeTopic otherwise.
 */
using UnityEngine;

public class ItemSelectTransition : BaseTopicTransition
{
	public Topic tradeTopic;
	public Topic noTradeTopic;
	public bool allowUniques;

	/// <summary>
	/// Set by a valid click or by the menu closing; while it is set, every Think call switches the
	/// topic.
	/// </summary>
	protected bool _finalized;
	/// <summary>
	/// True only after an item was removed; decides which topic Think picks.
	/// </summary>
	protected bool _traded;

	/// <summary>
	/// Comma-separated tags, all of which an item must carry; for example "food,raw" needs both
	/// tags.
	/// </summary>
	public string requiredItemTags = string.Empty;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		// Reset before the menu opens, so a closed menu with no click leads to noTradeTopic.
		_traded = false;
		Dungeon currentDungeon = Globals.GetInstance().GetDungeon();
		currentDungeon.ingameMenu.OpenMenu(currentDungeon.ingameMenu.itemSelect);
		currentDungeon.ingameMenu.itemSelect.SetItemCheck(CheckItem);
		currentDungeon.ingameMenu.itemSelect.onItemClick += OnItemClicked;
		currentDungeon.ingameMenu.itemSelect.onClose += OnLootMenuClosed;
		// Cleared last, so Think does not switch topics until a click or the menu close sets it
		// again.
		_finalized = false;
	}

	public void OnItemClicked(Container container, BaseItem item)
	{
		PopupManager popup = Globals.GetInstance().popup;
		// Invalid items only show an error popup; the menu stays open and no flag changes.
		if (!CheckItem(item))
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			popup.BeginPopup("Item invalid!");
			popup.AddWidget<PopupLabel>(string.Empty).SetLabel("This item is invalid.");
			popup.AddWidget<PopupSpacer>(string.Empty);
			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(delegate(PopupButton button)
			{
				popup.ClosePopup();
			});
			popup.EndPopup();
		}
		else
		{
			_finalized = true;
			_traded = true;
			// The item is taken out of whatever container holds it before the menu is deactivated.
			item.GetContainer().RemoveItem(item, true);
			HUD hud = Globals.GetInstance().GetDungeon().hud;
			hud.AddCombatMessage("Removed " + item.GetItemName() + "!");
			Dungeon currentDungeon = Globals.GetInstance().GetDungeon();
			currentDungeon.ingameMenu.Deactivate();
		}
	}

	public bool CheckItem(BaseItem item)
	{
		// A null item never passes the check.
		if (item == null)
		{
			return false;
		}
		// Unique items are rejected unless allowUniques is set.
		if (item.isUnique && !allowUniques)
		{
			return false;
		}
		bool valid = true;
		string[] tags = requiredItemTags.Split(',');
		// Stops at the first missing tag, since every listed tag is required.
		foreach (string tag in tags)
		{
			if (!item.HasItemTag(tag))
			{
				valid = false;
				break;
			}
		}
		return valid;
	}

	public override bool IsValid(TopicHandler handler)
	{
		return true;
	}

	public override void Think()
	{
		if (_finalized)
		{
			if (_traded)
			{
				_handler.SetTopic(tradeTopic);
			}
			else
			{
				_handler.SetTopic(noTradeTopic);
			}
		}
	}

	public void OnLootMenuClosed()
	{
		Dungeon currentDungeon = Globals.GetInstance().GetDungeon();
		currentDungeon.ingameMenu.itemSelect.onItemClick -= OnItemClicked;
		currentDungeon.ingameMenu.itemSelect.onClose -= OnLootMenuClosed;
		_finalized = true;
	}
}

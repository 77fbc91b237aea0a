/*
 * Extends the loot menu into a shop where each moved item is paid for with the global currency
 * item. VerifyTransfer blocks moves the receiving container cannot afford, ConstrainCount caps the
 * count by its funds, and FinalizeTransfer moves price times count currency units from receiver to
 * giver. Currency totals are shown as pooled counts and refreshed after each change.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TradeMenu : LootMenu
{
	public Text playerCurrencyDisplay;
	public Text containerCurrencyDisplay;

	/// <summary>
	/// Set by any verified transfer and cleared on each Activate.
	/// </summary>
	protected bool _transactionOccurred = false;

	public override void Activate()
	{
		base.Activate();
		_transactionOccurred = false;
		UpdateCurrencyDisplay();
	}

	public override void FinalizeTransfer(BaseItem item, int count, Container source, Container destination)
	{
		int num_change = 0;
		BaseItem currency = destination.GetItemByPrefab(Globals.GetInstance().currency);

		// E.g. price 5 and count 3 move 15 currency: removed from the destination, then added one
		// unit at a time to the source.
		num_change = item.price * count;

		// Free items move no currency, so a missing currency item is never touched here.
		if (num_change > 0)
		{
			destination.RemoveItemsByPrefab(currency.GetPrefab(), item.price * count);

			for (int x=0; x<num_change; x++)
				source.AddItem(currency.GetPrefab(), false);
		}

		UpdateCurrencyDisplay();
	}

	public override void SetOtherContainer(Container container)
	{
		base.SetOtherContainer(container);
		UpdateCurrencyDisplay();
	}

	public void UpdateCurrencyDisplay()
	{
		int player_currency = 0;
		int container_currency = 0;

		Container player_inventory = playerList.GetContainer();
		BaseItem current = player_inventory.GetItemByPrefab(Globals.GetInstance().currency);
		// A container without the currency item shows 0.
		if (current != null)
			player_currency = current.pooledCount;

		if (containerList.GetContainer() != null)
		{
			Container container_inventory = containerList.GetContainer();
			current = container_inventory.GetItemByPrefab(Globals.GetInstance().currency);
			if (current != null)
				container_currency = current.pooledCount;
		}
		else
		{
			container_currency = 0;
		}

		if (playerCurrencyDisplay != null)
			playerCurrencyDisplay.text = player_currency + " TP";
		
		if (containerCurrencyDisplay != null)
			containerCurrencyDisplay.text = container_currency + " TP";
	}

	public override void RefreshDisplays()
	{
		base.RefreshDisplays();
		UpdateCurrencyDisplay();
	}

	public override bool CanUseInPlace()
	{
		return false;
	}

	public override bool VerifyTransfer(BaseItem item, int count, Container source, Container destination)
	{
		BaseItem currency = destination.GetItemByPrefab(Globals.GetInstance().currency);

		int currency_count = 0;
		if (currency != null)
			currency_count = currency.pooledCount;

		// Funds are the destination's currency pooled count; a destination without currency has 0.
		if (currency_count < (item.price * count))
		{
            HUD hud = Globals.GetInstance().GetDungeon().hud;
            Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

            PopupManager popup = Globals.GetInstance().popup;
			popup.BeginPopup("Can't Afford!");

            if (destination == Globals.GetInstance().GetPlayer().GetInventory())
                popup.AddWidget<PopupLabel>(string.Empty).SetLabel("You can't afford that item!");
            else
                popup.AddWidget<PopupLabel>(string.Empty).SetLabel(destination.GetContainerName() + " can't afford that item!"); 

			popup.AddWidget<PopupSpacer>(string.Empty);

			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(
				delegate(PopupButton button)
				{
					popup.ClosePopup();
				});

			popup.EndPopup();
            return false;
		}
		else
		{
			_transactionOccurred = true;
			return true;
		}
	}

	public bool HasTransactionOccured()
	{
		return _transactionOccurred;
	}

	public override int ConstrainCount(BaseItem item, Container destination, int current_max)
	{
		BaseItem currency = destination.GetItemByPrefab(Globals.GetInstance().currency);
		// A destination without a currency item may take zero, even of free items.
		if (currency == null)
			return 0;

		// Caps by affordable units, e.g. 23 currency at price 5 allows 4; price 0 leaves the cap
		// unchanged.
		if (item.price != 0)
			current_max = Mathf.Min(current_max, currency.pooledCount / item.price);

		return current_max;
	}

	public override void OnMoveItemCountChanged(int count)
	{
		PopupManager popup = Globals.GetInstance().popup;
		PopupLabel label = popup.GetWidgetByName("item_count_label") as PopupLabel;

		// Shows count and total price, e.g. 3 units at price 5 read 3 ($15).
		if (label != null)
			label.SetLabel(count + " ($" + (moveTarget.price * count) + ")");
	}
}

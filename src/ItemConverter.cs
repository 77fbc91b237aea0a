/*
 * Turns an item the player picks into other items. OnInteract opens the in-game item select menu
 * and hooks its description, click and close events; GetConversionItems works out the yield from
 * tag-matched conversions plus, for equipment, one mod item per attached mod. Clicking an item
 * with a yield removes it from its container and adds the yield, spilling into an overflow
 * container when there is no room, while an empty yield shows the failure popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemConverter : MonoBehaviour, Interactable
{
	/// <summary>
	/// One possible yield: amount copies of item, given when the clicked item has every tag in the
	/// comma-separated requiredTag.
	/// </summary>
	[System.Serializable]
	public class ItemConversion
	{
		public BaseItem item;
		public string requiredTag = string.Empty;
		public int amount = 1;
	}

	public GameObject model;
	public List<ItemConversion> itemConversions;
    public Globals.SpecialContainers specialContainer;
    public Container overflowContainer;

	public string converterName = "Item Converter";
	public string failureTitle = string.Empty;
	public string failureText = string.Empty;

    public AudioClip convertSound;

    protected Player _player;

    /// <summary>
    /// A special container chosen in the inspector takes precedence over the overflowContainer
    /// field.
    /// </summary>
    public Container GetOverflowContainer()
    {
        if (specialContainer != Globals.SpecialContainers.None)
            return Globals.GetInstance().GetSpecialContainer(specialContainer);
        return overflowContainer;
    }

    public bool IsInteractable(Player player)
	{
		return true;
	}

	public virtual string GetInteractText(Player player)
	{
		string text = "Use\n" + converterName;
		return text;
	}

	public void OnInteract(Player player)
	{
		// Kept so OnItemSelectMenuClosed can refresh this player's interaction target.
		_player = player;
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		dungeon.ingameMenu.OpenMenu(dungeon.ingameMenu.itemSelect);
		dungeon.ingameMenu.itemSelect.heading.text = converterName;

		dungeon.ingameMenu.itemSelect.additionalDescriptionCallback += AdditionalDescription;
		dungeon.ingameMenu.itemSelect.onItemClick += OnItemClicked;
		dungeon.ingameMenu.itemSelect.onClose += OnItemSelectMenuClosed;

		if (model != null && model.GetComponent<Animation>() != null)
			if (!model.GetComponent<Animation>().IsPlaying("Open"))
				model.GetComponent<Animation>().Play("Open");
	}

	public string AdditionalDescription(BaseItem item)
	{
		// Lists the yield sorted by name, one line per output such as 2 copies of an item; no
		// yield at all gives the cannot-be-smashed text.
		Dictionary<BaseItem, int> conversionItems = GetConversionItems(item);

        List<BaseItem> items = new List<BaseItem>(conversionItems.Keys);
        if (items.Count == 0)
            return "Cannot be smashed.";

        items.Sort(SortItems);

        string text = "Will yield:\n\n";
        foreach (BaseItem i in items)
            text += conversionItems[i] + "x " + i.GetItemName() + "\n";
        return text;
	}

    public int SortItems(BaseItem a, BaseItem b)
    {
        // Orders by display name using string.CompareTo, which compares culture-sensitively.
        return a.GetItemName().CompareTo(b.GetItemName());
    }

	public Dictionary<BaseItem, int> GetConversionItems(BaseItem item)
	{
		// Maps each output item to its total count; conversions naming the same item add up, e.g.
		// amounts 2 and 3 give 5.
		Dictionary<BaseItem, int> items = new Dictionary<BaseItem, int>();

        // Handle regular item conversions
        foreach (ItemConversion conversion in itemConversions)
		{
			bool tagMismatch = false;

			// A single missing tag skips this whole conversion.
			foreach (string tag in conversion.requiredTag.Split(','))
			{
				if (!item.HasItemTag(tag))
				{
					tagMismatch = true;
					break;
				}
			}

			if (tagMismatch)
				continue;

			if (!items.ContainsKey(conversion.item))
				items[conversion.item] = 0;

			items[conversion.item] += conversion.amount;
        }

        // Handle any mods
        if (item is BaseEquipment)
        {
            // Gathers every ModItem from the global item list so each mod on the equipment can be
            // matched to the item that represents it.
            List<ModItem> validMods = new List<ModItem>();
            foreach (BaseItem i in Globals.GetInstance().GetItems())
            {
                if (!(i is ModItem))
                    continue;
                validMods.Add(i as ModItem);
            }

            List<EquipmentModification> mods = new List<EquipmentModification>((item as BaseEquipment).GetMods());
            foreach (EquipmentModification modification in mods)
            {
                foreach (ModItem mod_item in validMods)
                {
                    if (mod_item.mod == modification)
                    {
                        // Each matched mod yields one mod item, assigned rather than added, and
                        // only the first ModItem matching that mod counts.
                        items[mod_item] = 1;
                        break;
                    }
                }
            }
        }
        return items;
	}

	public void OnItemClicked(Container container, BaseItem item)
	{
		PopupManager popup = Globals.GetInstance().popup;
		Dictionary<BaseItem, int> items = GetConversionItems(item);

		// An empty yield plays the error sound and shows the configured failure popup; the item
		// stays where it is.
		if (items.Keys.Count == 0)
		{
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

			popup.BeginPopup(failureTitle);

			popup.AddWidget<PopupLabel>(string.Empty).SetLabel(failureText);
			popup.AddWidget<PopupSpacer>(string.Empty);

			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(
				delegate(PopupButton button)
				{
					popup.ClosePopup();
				});

			popup.EndPopup();
		}
		else
		{
            // If it's equipment, we should remove any mods when we smash it
            if (item is BaseEquipment)
            {
                // Detaches each yielded mod from the equipment before the equipment itself leaves
                // the container.
                foreach (BaseItem i in items.Keys)
                {
                    if (i is ModItem)
                    {
                        EquipmentModification mod = (i as ModItem).mod;
                        if (mod != null)
                            (item as BaseEquipment).RemoveMod(mod);
                    }
                }
            }

            container.RemoveItem(item);

            string text = "You obtained:" + '\n';

            List<BaseItem> new_keys = new List<BaseItem>(items.Keys);
            new_keys.Sort(SortItems);

            foreach (BaseItem new_item in new_keys)
            {
                // Units are added one at a time; whenever AddItem returns null that unit goes to
                // the overflow container instead.
                for (int x = 0; x < items[new_item]; x++)
                    if (container.AddItem(new_item) == null)
                        GetOverflowContainer().AddItem(new_item);
                text += items[new_item] + "x " + new_item.GetItemName() + '\n';
            }

            // Falls back to the HUD loot sound when no convert sound is set.
            if (convertSound != null)
                Globals.GetInstance().PlayGlobalSound(convertSound, "item");
            else
                Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.lootSound, "item");

			popup.BeginPopup("Success!");

			popup.AddWidget<PopupLabel>(string.Empty).SetLabel(text);
			popup.AddWidget<PopupSpacer>(string.Empty);

			popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(
			delegate(PopupButton button)
			{
				popup.ClosePopup();
			});

			popup.EndPopup();
		}
	}

	public void OnItemSelectMenuClosed()
	{
		Dungeon dungeon = Globals.GetInstance().GetDungeon();
		// Removes its own close handler, then refreshes the interaction target of the player
		// stored by OnInteract and forgets that player.
		dungeon.ingameMenu.itemSelect.onClose -= OnItemSelectMenuClosed;

		_player.UpdateInteractionTarget();
		_player = null;
	}

	public void OnTarget(Player player)
	{
	}
}

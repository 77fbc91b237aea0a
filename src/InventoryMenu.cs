/*
 * Player inventory screen: it lists the player's container filtered by category, shows the hovered
 * item's details, uses an item on left or right click, drops the selected item with Drop Item, and
 * binds the hovered item to hotkeys 1–9. Deactivate refuses while the inventory holds more items
 * than its slot limit and shows a popup instead. That refusal makes IngameMenu keep the menu open
 * and blocks switching to another screen.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventoryMenu : MenuScreen {
	public ContainerList playerList;
	/// <summary>
	/// Set through SelectItem on hover, and used as the target of Drop Item.
	/// </summary>
	public BaseItem _selectedItem;
	public Text itemName;
	public Text itemDescription;
	public List<Image> windowImages;
	public Color highlightedColor = Color.white;
	public Color dehighlightedColor = Color.white;
	
	/// <summary>
	/// Target of the hotkey buttons; it is cleared when hover ends and on each Activate.
	/// </summary>
	protected BaseItem hoveredItem;
	
	public override void Initialize(IngameMenu context) {
		base.Initialize(context);
		
		playerList.Initialize();
		playerList.onItemClicked += OnItemClicked;
		playerList.onItemHover += OnItemHover;
		
		SelectItem(null);
	}
	
	public override void Think() {
	}
	
	public BaseItem.ItemCategory currentCategory;
	
	public override void Activate() {
		base.Activate();
		
		playerList.SetContainer(Globals.GetInstance().GetPlayer().GetInventory());
		// The category filter resets to Auto every time the screen opens.
		currentCategory = BaseItem.ItemCategory.Auto;
		playerList.SetItemCategory(currentCategory);
		hoveredItem = null;
		
		playerList.Activate();
	}
	
	public override bool Deactivate() {
		// For example, with `slotLimit` 20, carrying 21 items shows the popup and blocks closing,
		// while exactly 20 is allowed.
		if (playerList.GetContainer().GetItems(false).Count > playerList.GetContainer().slotLimit) {
			HUD hud = Globals.GetInstance().GetDungeon().hud;
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			
			PopupManager popup = Globals.GetInstance().popup;
			popup.BeginPopup("Overencumbered!");
			popup.AddWidget<PopupLabel>().SetLabel("You are carrying too many items! Drop or use items until you no longer exceed your carry limit.");
			popup.AddWidget<PopupSpacer>();
			popup.AddWidget<PopupButton>().SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(
				( (PopupButton button) => {
					// Okay closes only the popup; the inventory stays open so the player can drop
					// or use items.
					popup.ClosePopup();
				} )
			);
			popup.EndPopup();
			
			// IngameMenu.Deactivate and OpenMenu both stop as soon as this returns false.
			return false;
		}
		
		playerList.Deactivate();
		
		return base.Deactivate();
	}
	
	public void OnItemHover(BaseListItem<BaseItem> list_item, bool hover) {
		if (hover) {
			SelectItem(list_item.GetItem());
			hoveredItem = list_item.GetItem();
		}
		else {
			SelectItem(null);
			hoveredItem = null;
		}
	}

	public virtual void OnItemClicked(BaseListItem<BaseItem> list_item, PointerEventData.InputButton button) {
		InventoryListItem inv_item = list_item as InventoryListItem;
		if (button == PointerEventData.InputButton.Left) {
			// Left and right clicks both use the clicked item.
			Globals.GetInstance().GetPlayer().UseItem(inv_item.GetItem());
		}
		else if (button == PointerEventData.InputButton.Right) {
			Globals.GetInstance().GetPlayer().UseItem(inv_item.GetItem());
		}
	}
	
	public void SelectItem(BaseItem item) {
		_selectedItem = item;
		
		if (_selectedItem == null) {
			itemName.text = "No item";
			itemDescription.text = "No item selected.";
			foreach(Image image in windowImages) {
				image.color = dehighlightedColor;
			}
		}
		else {
			itemName.text = item.GetItemName();
			itemDescription.text = item.GetDescription();
			foreach(Image image in windowImages) {
				image.color = highlightedColor;
			}
		}
	}
	
	public override void OnReceiveFocus() {
		// Passes focus straight to the item list whenever this screen receives it.
		SetInputFocus(playerList);
	}
	
	public override bool HandleInput() {
		if (GameInput.GetInstance().GetButtonDown("Next Category")) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
			// The order of categories comes from Globals and is stepped one at a time.
			currentCategory = Globals.GetInstance().GetNextItemCategory(currentCategory);
			playerList.SetItemCategory(currentCategory);
		}
		else if (GameInput.GetInstance().GetButtonDown("Previous Category")) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
			currentCategory = Globals.GetInstance().GetPreviousItemCategory(currentCategory);
			playerList.SetItemCategory(currentCategory);
		}
		
		// Drop Item acts on the selected item, while the hotkey buttons act on the hovered item.
		if (GameInput.GetInstance().GetButtonDown("Drop Item") && _selectedItem != null) {
			DropItem(_selectedItem);
		}
		if (GameInput.GetInstance().GetButtonDown("Cancel")) {
			_context.Deactivate();
		}
		else if (GameInput.GetInstance().GetButtonDown("Interact") && !GameInput.GetInstance().joystickActive) {
			_context.Deactivate();
		}
		// "Hotkey N" binds the hovered item to slot N-1, and only one binding is handled per
		// frame. The row text is then refreshed so its hotkey prefix shows the new binding.
		if (hoveredItem != null) {
			if (GameInput.GetInstance().GetButtonDown("Hotkey 1")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 0);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 2")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 1);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 3")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 2);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 4")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 3);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 5")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 4);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 6")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 5);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 7")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 6);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 8")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 7);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
			else if (GameInput.GetInstance().GetButtonDown("Hotkey 9")) {
				Globals.GetInstance().GetPlayer().SetHotkey(hoveredItem, 8);
				playerList.GetListItemForItem(hoveredItem).UpdateText();
			}
		}
		return false;
	}
	
	/// <summary>
	/// Drops the item through the owner of whichever container currently holds it.
	/// </summary>
	public void DropItem(BaseItem item) {
		item.GetContainer().owner.DropItem(item);
	}
}

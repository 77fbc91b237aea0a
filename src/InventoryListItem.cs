/*
 * Renders one inventory row: the icon tinted by equipped state, the label colour set by stack
 * space and uniqueness, a hotkey prefix, the formatted name and an optional price. The row must
 * belong to a ContainerList, because its context is cast to one to read the container.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class InventoryListItem : BaseListItem<BaseItem> {
	public Text label;
	public Text priceLabel;
	public Image itemIcon;
	
	protected Color _defaultColor;
	
	protected override void _Initialize() {
		// Remembers the label's designed colour so rows can return to it after being shown yellow
		// or magenta.
		_defaultColor = label.color;
	}
	
	protected override void _UpdateText() {
		StringBuilder builder = new StringBuilder();
		if (_item != null) {
			if (itemIcon != null) {
				itemIcon.sprite = Globals.GetInstance().GetItemIcon(_item);
				if (_item.GetContainer() != null && _item.GetContainer().owner != null && _item.GetContainer().owner.IsEquipped(_item)) {
					itemIcon.color = Globals.GetInstance().equippedColor;
				}
				else {
					itemIcon.color = Globals.GetInstance().unequippedColor;
				}
			}
			
			// Uses the default colour when the item is not pooled, still has stack space in the
			// list's container, or the container ignores stack caps; otherwise the row is yellow.
			if (!_item.pooled || _item.HasStackSpace(((ContainerList)_context).GetContainer()) || ((ContainerList)_context).GetContainer().ignoreStackCaps) {
				label.color = _defaultColor;
			}
			else {
				label.color = Color.yellow;
			}
			// Uniqueness overrides the stack colour.
			if (_item.isUnique) {
				label.color = Color.magenta;
			}
			
			int hotkey_index = -1;
			// Hotkeys are looked up only for items in the player's own inventory.
			if (_item.GetContainer() == Globals.GetInstance().GetPlayer().GetInventory()) {
				hotkey_index = Globals.GetInstance().GetPlayer().GetHotkeyIndex(_item);
			}
			
			// On joystick, only a bound hotkey icon is shown; on keyboard the icon is bracketed.
			// Index 0 maps to "Hotkey 1".
			if (GameInput.IsJoystick()) {
				if (hotkey_index >= 0 && GameInput.GetInstance().HasBinding("Hotkey "+(hotkey_index+1))) {
					builder.Append(GameInput.GetInstance().GetIcon("Hotkey "+(hotkey_index+1)));
				}
			}
			else if (hotkey_index >= 0) {
				builder.Append("["+GameInput.GetInstance().GetIcon("Hotkey "+(hotkey_index+1))+"]");
			}
			
			builder.Append(_item.GetFormattedName());
			
			if (priceLabel != null) {
				priceLabel.text = _item.price + " TP";
			}
		}
		// With no item, the label is cleared to an empty string.
		label.text = builder.ToString();
	}
}

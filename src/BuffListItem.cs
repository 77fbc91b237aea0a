/*
 * Shows the buff's full name at the level held by the list's character.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BuffListItem : BaseListItem<BaseBuff> {
	public Text label;

	protected override void _UpdateText() {
		label.text = _item.GetFullName(((BuffList)_context).GetCharacter().GetBuffLevel(_item));
	}
}

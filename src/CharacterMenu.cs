/*
 * Shows the player's buffs and attribute lists in one screen, filling a shared name and
 * description panel from whatever buff row or attribute display is hovered. Activate binds the
 * screen to the current player, starts on the Hangover category and picks the first focused list.
 * Horizontal input moves `_inputIndex` between the buff list (-1) and the attribute lists (0 and
 * up), and UpdateInputFocus turns that index into input focus. SetCharacter subscribes to the
 * player's `onStatusChanged` so the attribute lists refresh on every status change, and Deactivate
 * drops that subscription by passing null.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class CharacterMenu : MenuScreen {
	public BuffList buffList;
	public Text buffName;
	public Text buffDescription;
	protected Player _character;
	
	public List<AttributeList> attributeLists;
	public List<Image> windowImages;
	public Color highlightedColor = Color.white;
	public Color dehighlightedColor = Color.white;
	/// <summary>
	/// -1 selects the buff list and 0 to `attributeLists.Count-1` select an attribute list;
	/// UpdateInputFocus clamps any other value into that range.
	/// </summary>
	public int _inputIndex;
	
	public override void Initialize(IngameMenu context) {
		base.Initialize(context);
		
		buffList.Initialize();
		buffList.onItemHover += OnItemHover;
		// Puts the panel into its "nothing selected" text with dehighlighted windows before any
		// hover event has arrived.
		SelectItem(null);
		
		foreach (AttributeList list in attributeLists) {
			list.Initialize();
			list.onAttributeHover += OnAttributeHover;
		}
	}
	
	public override void OnReceiveFocus() {
		UpdateInputFocus();
	}
	
	public List<BaseBuff.BuffType> displayedBuffTypes;
	public BaseBuff.BuffType currentBuffType;
	
	public override void Activate() {
		base.Activate();
		
		currentBuffType = BaseBuff.BuffType.Hangover;
		buffList.SetBuffCategory(currentBuffType);
		
		SetCharacter(Globals.GetInstance().GetPlayer());
		
		buffList.Activate();
		
		// Starts focus on the buff list; the check below moves it to the first attribute list
		// instead.
		_inputIndex = -1;
		// If there are no items set, there is no hover event that will refresh the input list.
		if (buffList.GetItems().Count == 0) {
			_inputIndex = 0;
		}
		UpdateInputFocus();
	}
	
	/// <summary>
	/// Makes horizontal input edge-triggered: one push moves focus by one step, and the flag is
	/// re-armed only once the axis returns inside ±0.5.
	/// </summary>
	protected bool _horizontalReleased = true;
	
	/// <summary>
	/// Clamps the index, then focuses the matching list. For example, with two attribute lists,
	/// pressing right at index 1 gives 2, which is clamped back to 1, so focus stays put. With no
	/// attribute lists the upper bound is -1, so every index lands on the buff list. Focus is only
	/// reassigned when the target does not already have it.
	/// </summary>
	public void UpdateInputFocus() {
		if (_inputIndex < -1) {
			_inputIndex = -1;
		}
		if (_inputIndex > attributeLists.Count-1) {
			_inputIndex = attributeLists.Count-1;
		}
		GameInputReceiver display = null;
		if (_inputIndex == -1) {
			display = buffList;
		}
		else {
			display = attributeLists[_inputIndex];
		}
		if (!display.HasFocus()) {
			SetInputFocus(display);
		}
	}
	
	public override bool Deactivate() {
		buffList.Deactivate();
		SetCharacter(null);
		
		return base.Deactivate();
	}
	
	/// <summary>
	/// Unsubscribes from the previous player before switching, so an old character no longer
	/// triggers refreshes. A null character is accepted, and the attribute lists are refreshed in
	/// either case.
	/// </summary>
	public void SetCharacter(Player character) {
		if (_character != null) {
			_character.onStatusChanged -= RefreshAttributes;
		}
		_character = character;
		buffList.SetCharacter(_character);
		if (_character != null) {
			_character.onStatusChanged += RefreshAttributes;
		}
		RefreshAttributes();
	}
	
	public void RefreshAttributes() {
		foreach (AttributeList list in attributeLists) {
			list.UpdateForCharacter(_character);
		}
	}
	
	public void OnItemHover(BaseListItem<BaseBuff> list_item, bool hover) {
		if (hover) {
			SelectItem(list_item.GetItem());
		}
		else {
			SelectItem(null);
		}
	}
	
	public void OnAttributeHover(AttributeDisplay attribute_display, bool hover) {
		if (hover) {
			SelectAttribute(attribute_display);
		}
		else {
			SelectAttribute(null);
		}
	}
	
	/// <summary>
	/// When given null, the placeholder text depends on the current category: Hangover, Buzz, or
	/// any other type.
	/// </summary>
	public void SelectAttribute(AttributeDisplay attribute_display) {
		if (attribute_display == null) {
			if (currentBuffType == BaseBuff.BuffType.Hangover) {
				buffName.text = "No hangover";
				buffDescription.text = "No hangover selected.";
			}
			else if (currentBuffType == BaseBuff.BuffType.Buzz) {
				buffName.text = "No buzz";
				buffDescription.text = "No buzz selected.";
			}
			else {
				buffName.text = "No buff";
				buffDescription.text = "No buff selected.";
			}
			foreach(Image image in windowImages) {
				image.color = dehighlightedColor;
			}
		}
		else {
			buffName.text = attribute_display.GetName();
			buffDescription.text = attribute_display.GetDescription();
			foreach(Image image in windowImages) {
				image.color = highlightedColor;
			}
		}
	}
	
	public void SelectItem(BaseBuff buff) {
		if (buff == null) {
			buffName.text = "No attribute";
			buffDescription.text = "No attribute selected.";
			foreach(Image image in windowImages) {
				image.color = dehighlightedColor;
			}
		}
		else {
			// The title includes the buff level as reported by the character held by `buffList`.
			buffName.text = buff.GetFullName(buffList.GetCharacter().GetBuffLevel(buff));
			string text = string.Empty;
			// Flavor text is added only when it is non-empty. It is quoted and italicised, with a
			// blank line before the description.
			if (buff.buffFlavorText != string.Empty) {
				text += "\"<i>"+buff.buffFlavorText+"\"</i>\n\n";
			}
			text += buff.buffDescription;
			buffDescription.text = text;
			foreach(Image image in windowImages) {
				image.color = highlightedColor;
			}
		}
	}
	
	public override bool HandleInput() {
		if (GameInput.GetInstance().GetButtonDown("Next Category")) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
			// Wraps forward through `displayedBuffTypes`. With 3 types and the current one at
			// index 2, the result is (2+1)%3 = 0.
			int current_category_index = displayedBuffTypes.IndexOf(currentBuffType);
			current_category_index = (current_category_index+1)%displayedBuffTypes.Count;
			currentBuffType = displayedBuffTypes[current_category_index];
			buffList.SetBuffCategory(currentBuffType);
		}
		else if (GameInput.GetInstance().GetButtonDown("Previous Category")) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
			int current_category_index = displayedBuffTypes.IndexOf(currentBuffType);
			// Adding `Count` keeps the left operand non-negative, so stepping back from index 0
			// with 3 types gives (3+0-1)%3 = 2 rather than a negative index.
			current_category_index = (displayedBuffTypes.Count+current_category_index-1)%displayedBuffTypes.Count;
			currentBuffType = displayedBuffTypes[current_category_index];
			buffList.SetBuffCategory(currentBuffType);
		}
		
		if (GameInput.GetInstance().GetButtonDown("Cancel")) {
			CloseMenu();
		}
		else if (GameInput.GetInstance().GetButtonDown("Interact") && !GameInput.GetInstance().joystickActive) {
			CloseMenu();
		}
		
		if (_horizontalReleased) {
			if (GameInput.GetInstance().GetAxisRaw("Horizontal") < -0.5f) {
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
				_inputIndex--;
				UpdateInputFocus();
				_horizontalReleased = false;
			}
			else if (GameInput.GetInstance().GetAxisRaw("Horizontal") > 0.5f) {
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
				_inputIndex++;
				UpdateInputFocus();
				_horizontalReleased = false;
			}
		}
		// Re-arms horizontal movement once the stick or key is back in the dead zone.
		if (GameInput.GetInstance().GetAxisRaw("Horizontal") <= 0.5f && GameInput.GetInstance().GetAxisRaw("Horizontal") >= -0.5f) {
			_horizontalReleased = true;
		}
		
		return false;
	}
}

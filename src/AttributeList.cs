/*
 * Treats the AttributeDisplay children of this object as one selectable group. Initialize collects
 * them, including inactive ones, links each back to this list and forwards their hover callbacks
 * to onAttributeHover. Selection is held in both _selectedItem and _selectedIndex, and SelectItem
 * keeps the two in step. Mouse hover on a display calls SelectItem directly. With a joystick,
 * HandleInput steps the index up or down with wraparound and a repeat delay.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class AttributeList : GameInputReceiver {
	public AttributeDisplay.AttributeDisplayCallback onAttributeHover;

	protected List<AttributeDisplay> _attributeDisplays;

	/// <summary>
	/// -1 means nothing is selected; SelectItem maintains it.
	/// </summary>
	protected int _selectedIndex = 0;

	/// <summary>
	/// Seconds left before the next joystick step; at 0 the next push moves at once.
	/// </summary>
	protected float _nextScrollTime = 0f;
	protected AttributeDisplay _selectedItem = null;

	public void Initialize() {
		_attributeDisplays = new List<AttributeDisplay>();

		AttributeDisplay[] displays = GetComponentsInChildren<AttributeDisplay>(true);
		foreach (AttributeDisplay display in displays) {
			display.Initialize(this);
			// The reset runs before the forwarding callback is attached, so this initial un-hover
			// is not reported through onAttributeHover.
			display.OnHover(false);
			display.onHover += OnAttributeHover;
			_attributeDisplays.Add(display);
		}
	}

	public void OnAttributeHover(AttributeDisplay display, bool over) {
		if (onAttributeHover != null) {
			onAttributeHover.Invoke(display, over);
		}
	}

	public void UpdateForCharacter(BaseCharacter character) {
		foreach (AttributeDisplay display in _attributeDisplays) {
			display.UpdateForCharacter(character);
		}
	}

	public override void OnLoseFocus() {
		// SelectItem(null) sets the index to -1, so the index is saved and restored to keep the
		// last position while focus is away.
		int idx = _selectedIndex;
		_nextScrollTime = 0f;
		SelectItem(null);
		_selectedIndex = idx;
	}

	public override void OnReceiveFocus() {
		_selectedIndex = 0;
		if (_selectedIndex < 0) {
			_selectedIndex = 0;
		}
		_nextScrollTime = 0f;
		OnInputUpdate();
	}

	public override bool HandleInput() {
		// The repeat delay counts down in real time and is clamped so it lands exactly on 0.
		if (_nextScrollTime > 0) {
			_nextScrollTime -= RealTime.deltaTime;
			if (_nextScrollTime < 0) {
				_nextScrollTime = 0;
			}
		}

		if (!GameInput.GetInstance().joystickActive) {
			return false;
		}

		// Down moves the index +1 and wraps from last to first, so with 5 displays index 4 becomes
		// 0. Holding the stick steps once per scrollTime. Returning to the dead zone clears the
		// timer, so the next push steps immediately.
		if (GameInput.GetInstance().GetAxisRaw("Vertical") < -0.5f) {
			if (_nextScrollTime == 0) {
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
				_selectedIndex += 1;
				if (_selectedIndex >= _attributeDisplays.Count) {
					_selectedIndex = 0;
				}
				UpdateSelectionFromIndex();
				_nextScrollTime = GameInput.GetInstance().scrollTime;
			}
		}
		else if (GameInput.GetInstance().GetAxisRaw("Vertical") > 0.5f) {
			if (_nextScrollTime == 0) {
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
				_selectedIndex -= 1;
				if (_selectedIndex < 0) {
					_selectedIndex = _attributeDisplays.Count - 1;
				}
				UpdateSelectionFromIndex();
				_nextScrollTime = GameInput.GetInstance().scrollTime;
			}
		}
		else {
			_nextScrollTime = 0;
		}

		if (_selectedItem != null) {
			if (GameInput.GetInstance().GetButtonDown("Accept")) {
			}
		}

		return false;
	}

	/// <summary>
	/// Clamps an index past the end to the last display. A negative index or an empty list clears
	/// the selection.
	/// </summary>
	public void UpdateSelectionFromIndex() {
		if (_selectedIndex >= 0) {
			if (_selectedIndex >= _attributeDisplays.Count) {
				_selectedIndex = _attributeDisplays.Count - 1;
			}

			if (_attributeDisplays.Count > 0) {
				SelectItem(_attributeDisplays[_selectedIndex]);
			}
			else {
				SelectItem(null);
			}
		}
		else {
			SelectItem(null);
		}
	}

	public void OnInputUpdate() {
		if (GameInput.IsJoystick()) {
			if (HasFocus()) {
				UpdateSelectionFromIndex();
			}
		}
		else {
			SelectItem(null);
		}
	}

	/// <summary>
	/// Re-evaluates the selection whenever the input device changes; OnDisable removes the
	/// registration.
	/// </summary>
	public void OnEnable() {
		GameInput.RegisterInputChangeCallback(OnInputUpdate);
	}

	public void OnDisable() {
		GameInput.UnregisterInputChangeCallback(OnInputUpdate);
	}

	/// <summary>
	/// Deselects and reports the previous display before selecting the new one. The index comes
	/// from IndexOf, which gives -1 for null or for a display not in the list.
	/// </summary>
	public void SelectItem(AttributeDisplay item) {
		if (_selectedItem != null) {
			onAttributeHover.Invoke(_selectedItem, false);
			_selectedItem.OnSelect(false);
			_selectedItem = null;
		}
		_selectedItem = item;
		_selectedIndex = -1;
		if (_selectedItem != null) {
			_selectedIndex = _attributeDisplays.IndexOf(item);
			_selectedItem.OnSelect(true);
			onAttributeHover.Invoke(_selectedItem, true);
		}
	}
}

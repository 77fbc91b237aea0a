/*
 * Popup widget that wraps a UI InputField and passes each text change, together with the widget,
 * to the registered callbacks. In joystick mode, Accept moves the event system's selection into
 * the field so the user can type, and losing focus drops that selection again.
 */
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
 
public class PopupInputText : SelectablePopupWidget {
	public delegate void InputDelegate(PopupInputText input, string text); 
	 
	public InputField inputField; 
	 
	public InputDelegate onChanged; 
	 
	public override void Initialize(IMenu context) { 
		base.Initialize(context);

		inputField.onValueChange.AddListener(OnChange);
	} 
	 
	public void OnChange(string value) {
		if (onChanged != null) {
			onChanged(this, value);
		}
	}
	 
	public PopupInputText AddCallback(InputDelegate callback) { 
		onChanged += callback; 
		return this; 
	}

	public override void OnLoseFocus() {
		base.OnLoseFocus();
		
		// The selection is cleared only while it is still this field, so focus that has moved
		// elsewhere is kept.
		if (GameInput.IsJoystick() && EventSystem.current.currentSelectedGameObject == inputField.gameObject) {
			EventSystem.current.SetSelectedGameObject(null);
		}
	}

	public override bool HandleInput() {
		if (GameInput.IsJoystick() && GameInput.GetInstance().GetButtonDown("Accept")) {
			EventSystem.current.SetSelectedGameObject(inputField.gameObject);
			return true;
		}
		
		return false;
	}
	 
	public PopupInputText SetCharacterLimit(int limit) {
		inputField.characterLimit = limit;
		return this;
	}
	
	public PopupInputText SetText(string text) {
		inputField.text = text;
		return this;
	}
}

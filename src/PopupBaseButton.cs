/*
 * Clickable popup-menu button whose fluent setters return the concrete subclass T, so calls can be
 * chained. Pointer clicks, the Accept button and hotkey presses all go through OnClick, which
 * calls every registered callback with the button. The label shows an input icon for the hotkey,
 * and it is rebuilt whenever the input scheme changes while the button is enabled.
 */
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class PopupBaseButton<T> : SelectablePopupWidget, IPointerEnterHandler, IPointerExitHandler, IScrollHandler, IPointerClickHandler, IDragHandler where T : MonoBehaviour {
	public delegate void ButtonCallback(T button); 
	 
	public Text label; 
	 
	protected string _labelText; 
	protected ButtonCallback _onClick;
	 
	public override void Initialize(IMenu context) { 
		base.Initialize(context);
	} 
	 
	public T SetAlignment(TextAnchor alignment) {
		label.alignment = alignment;
		// "this as T" only yields the button when the subclass is declared with itself as T.
		return this as T;
	}
	
	public T SetHotkey(string new_hotkey) {
		hotkey = new_hotkey;
		UpdateLabel();
		
		return this as T;
	}
	 
	public T SetLabel(string text) { 
		_labelText = text; 
		UpdateLabel(); 
		 
		return this as T; 
	} 
	 
	public virtual void UpdateLabel() { 
		if (label == null) { 
			return; 
		} 
		
		string label_text = string.Empty;
		
		// When a hotkey is set, the label reads the input icon, then ") ", then the stored text.
		if (hotkey != string.Empty) {
			label_text = GameInput.GetInstance().GetIcon(hotkey) + ") ";
		}
		
		label_text += _labelText;
		 
		label.text = label_text; 
	} 
	 
	public T AddCallback(ButtonCallback callback) { 
		_onClick += callback; 
		return this as T; 
	} 
	 
	public void OnDragStart() { 
	} 
	 
	public void OnHover(bool over) { 
		// Pointer hover is ignored in joystick mode, where focus drives the selection overlay
		// instead.
		if (!GameInput.IsJoystick()) {
			if (over) { 
				Select(true);
			} else { 
				Select(false);
			} 
		}
	}

	public override bool HandleInput() {
		if (GameInput.GetInstance().GetButtonDown("Accept")) {
			OnClick();
			return true;
		}
		
		return false;
	}

	public virtual void OnClick() { 
		// While the component is disabled, clicks from every source are dropped.
		if (!enabled) { return; } 
		 
		if (_onClick != null) { 
			_onClick((this as T)); 
		} 
	}
	 
	public override bool OnKeyPress() {
		OnClick();
		return true;
	}
	 
	public T SetName(string widget_name) { 
		widgetName = widget_name; 
		return this as T; 
	} 
	 
	public void OnEnable() { 
		GameInput.RegisterInputChangeCallback(UpdateLabel); 
	} 
	 
	public void OnDisable() { 
		GameInput.UnregisterInputChangeCallback(UpdateLabel); 
	}
	
	public virtual void OnPointerClick(PointerEventData eventData) {
		OnClick();
	}
	
	public virtual void OnPointerEnter(PointerEventData eventData) {
		OnHover(true);
	}
	
	public virtual void OnPointerExit(PointerEventData eventData) {
		OnHover(false);
	}
	
	public void OnScroll(PointerEventData data) {
		if (_context.GetScrollView() != null)
			_context.GetScrollView().OnScroll(data);
	}
	
	public void OnDrag(PointerEventData data) {
		OnHover(false);
	}
}

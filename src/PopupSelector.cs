/*
 * Left/right chooser that cycles through a list of text-value options and shows the current
 * option's text in its label. The selection moves when either half of the overlay is clicked or
 * when the horizontal axis is held. Each move wraps around at the ends and fires the click
 * callbacks. GetValue returns the value of the selected option.
 */
using System;
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic; 
 
public class PopupSelector : PopupBaseButton<PopupSelector> {
	public class Option {
		public string text;
		public object value;
		
		public Option(string option_text, object option_value) {
			text = option_text;
			value = option_value;
		}
	}
	
	protected List<Option> _selectionOptions;
	
	protected int _selectedIndex; 
	
	protected float _nextScrollTime;
	
	protected int _scrolls;
	
	public override void Initialize(IMenu context) {
		base.Initialize(context);
		
		_selectionOptions = new List<Option>();
	}
	
	public PopupSelector SelectOptionByText(string text) {
		for (int i = 0; i < _selectionOptions.Count; ++i) {
			Option option = _selectionOptions[i];
			
			if (option.text == text) {
				_selectedIndex = i;
				UpdateSelection();
				break;
			}
		}
		
		return this;
	}
	
	public PopupSelector SelectOption(Option new_option) {
		for (int i = 0; i < _selectionOptions.Count; ++i) {
			Option option = _selectionOptions[i];
			
			// This is a reference comparison, so only the same Option instance matches, not one
			// with equal text and value.
			if (option == new_option) {
				_selectedIndex = i;
				UpdateSelection();
				break;
			}
		}
		
		return this;
	}
	
	public PopupSelector SelectOptionByValue(object val) {
		for (int i = 0; i < _selectionOptions.Count; ++i) {
			Option option = _selectionOptions[i];
			
			if (option.value.Equals(val)) {
				_selectedIndex = i;
				UpdateSelection();
				break;
			}
		}
		
		return this;
	}
	
	public override void OnPointerClick(PointerEventData eventData) {
		Vector2 local_pos = new Vector2();
		
		if (RectTransformUtility.RectangleContainsScreenPoint(selectionOverlay.rectTransform, eventData.position, eventData.enterEventCamera) &&
			RectTransformUtility.ScreenPointToLocalPointInRectangle(selectionOverlay.rectTransform, eventData.position, eventData.pressEventCamera, out local_pos)) {
			// The side of the overlay centre that was clicked sets the step: left moves back one
			// option, right moves forward one.
			MoveSelection((int)Mathf.Sign(local_pos.x - selectionOverlay.rectTransform.rect.center.x));
		}
	}
	 
	public PopupSelector SetOptions(List<Option> options) { 
		// The caller's list is stored as the same reference, so later edits to that list show up
		// here.
		_selectionOptions = options; 
		UpdateSelection(); 
		return this; 
	} 
	 
	public void UpdateSelection() { 
		if (_selectionOptions == null || _selectionOptions.Count == 0) { 
			_selectedIndex = 0; 
			label.text = string.Empty; 
			return; 
		} 
		 
		// Clamping keeps the index valid after the list shrinks; for example, index 5 with three
		// options becomes 2.
		_selectedIndex = Mathf.Clamp(_selectedIndex, 0, _selectionOptions.Count - 1); 
		 
		Option selected = _selectionOptions[_selectedIndex];
		label.text = selected.text;
	} 
	 
	public override void UpdateLabel() { 
		UpdateSelection();
	} 
	 
	public override object GetValue() { 
		if (_selectionOptions.Count == 0) { 
			return null; 
		} 
		 
		return _selectionOptions[_selectedIndex].value;
	} 
	
	public void MoveSelection(int direction) {
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveSliderSound, "user_input");
		
		// Wraps once in either direction: with four options, 0 minus 1 gives 3, and 3 plus 1 gives
		// 0.
		_selectedIndex = (_selectedIndex + direction);
		
		if (_selectedIndex < 0) {
			_selectedIndex += _selectionOptions.Count;
		}
		
		if (_selectedIndex >= _selectionOptions.Count) {
			_selectedIndex -= _selectionOptions.Count;
		}
		
		// Callbacks fire after the index has moved but before the label is refreshed.
		OnClick();
		
		UpdateSelection(); 
	}
	 
	public override bool HandleInput() {
		if (Mathf.Abs(GameInput.GetInstance().GetAxisRaw("Horizontal")) > 0.5f) {
			// While the axis is held past half deflection, the widget consumes the input;
			// releasing the axis resets the repeat timer and the counter.
			if (_nextScrollTime == 0.0f) { 
				int direction = (int)Mathf.Sign(GameInput.GetInstance().GetAxisRaw("Horizontal"));
				
				MoveSelection(direction);
				
				_scrolls++;
				// Each repeat shortens the wait, so the nth step waits scrollTime divided by n.
				_nextScrollTime = GameInput.GetInstance().scrollTime / _scrolls;
			} 
			
			return true;
		} else { 
			_nextScrollTime = 0.0f; 
			_scrolls = 0; 
		}
		
		return false;
	} 
}

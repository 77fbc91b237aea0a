/*
 * Toggle button whose click plays the slider sound, flips the checkmark on or off and then runs
 * the base click callbacks; GetValue returns the selected flag.
 */
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class RadioButton : PopupBaseButton<RadioButton> {
	public Image checkMark;
	
	protected bool _selected;
	
	public override void Initialize(IMenu context) { 
		base.Initialize(context);
		
		UpdateCheckmark();
	}
	 
	public override object GetValue() { 
		return _selected; 
	}
	
	public RadioButton SetSelected(bool selected) {
		_selected = selected;
		UpdateCheckmark();
		return this;
	}
	
	public override void OnClick() {
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveSliderSound, "user_input");
		
		// The state flips before the base call, so callbacks see the new state.
		SetSelected(!_selected);
		
		base.OnClick();
	}
	
	public void UpdateCheckmark() {
		if (_selected) {
			checkMark.gameObject.SetActive(true);
		} else {
			checkMark.gameObject.SetActive(false);
		}
	}
}

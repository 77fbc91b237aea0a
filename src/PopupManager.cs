/*
 * Menu used as a single popup. BeginPopup opens and clears it, callers then add widgets, and
 * EndPopup shows it, finalizes the layout and plays the open sound. ClosePopup deactivates it,
 * plays the close sound and hides the input blocker.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class PopupManager : Menu {
	public Text popupTitle;
	public Image background; 
	
	public GameObject blocker; 
	
	public override void Initialize() {
		base.Initialize();
		
		onSelectionMoved += PlayDefaultSelectionMoveSound; 
		
		templateContainer.SetActive(false);

		gameObject.SetActive(false);
	}
	
	public void BeginPopup(string popup_title = "") {
		// A popup that is already open is closed first, so only one is shown at a time and its
		// close sound plays.
		if (_active) {
			ClosePopup();
		}
		
		Activate();
		
		popupTitle.text = popup_title;

		Clear();
		
		blocker.SetActive(true);
		
		GetComponent<HUDAnimation>().Rewind();
		GetComponent<HUDAnimation>().Play("Open_Popup");
	}
	
	public void ClosePopup() {
		if (_active) {
			Deactivate();
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().closePopupSound, "popup"); 
			
			blocker.SetActive(false);
		}
	}
	
	public void EndPopup() {
		gameObject.SetActive(true);
		
		FinalizeMenu();

		SelectIfJoystick();
		
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().openPopupSound, "popup");
	} 
	
	public override float Reposition() {
		float final_y = base.Reposition();
		final_y += 8;
		
		// The background height runs from the widget container's offset up to the laid-out height
		// plus 8, and the background is centred halfway up that height.
		background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, final_y + (-1 * widgetContainer.transform.localPosition.y));
		background.transform.localPosition = new Vector3(0.0f, final_y / 2.0f, 0.0f);
	
		return final_y;
	}
	
	public void CleanPopup() {
		gameObject.SetActive(false);
	}
}

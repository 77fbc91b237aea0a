/*
 * Popup widget that shows focus by making its selection overlay fully opaque or fully transparent
 * while keeping the overlay's colour. It starts unselected when initialized and then follows focus
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;
 
public class SelectablePopupWidget : PopupWidget {
	public Image selectionOverlay;
	
	public override void Initialize(IMenu context) {
		Select(false);
		base.Initialize(context);
	}

	public override void OnReceiveFocus() {
		Select(true);
	}
	
	public override void OnLoseFocus() {
		Select(false);
	}
	
	public void Select(bool select) {
		if (select) {
			selectionOverlay.color = new Color(selectionOverlay.color.r, selectionOverlay.color.g, selectionOverlay.color.b, 1.0f);
		} else {
			selectionOverlay.color = new Color(selectionOverlay.color.r, selectionOverlay.color.g, selectionOverlay.color.b, 0.0f);
		}
	}
}

/*
 * Empty layout widget whose height sets the gap between popup rows.
 */
using UnityEngine;

public class PopupSpacer : PopupWidget {
	public PopupSpacer SetHeight(int size) {
		(transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);
		return this;
	}
}

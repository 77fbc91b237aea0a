/*
 * While enabled, the image shows the assigned sprite; on disable it goes back to the sprite that
 * was there before, and the saved copy is cleared.
 */
using UnityEngine;
using UnityEngine.UI;

public class Anim_ChangeSpriteOnEnable : MonoBehaviour {
	public Image image;

	public Sprite sprite;

	protected Sprite _oldSprite;

	public void OnEnable() {
		this._oldSprite = this.image.sprite;

		this.image.sprite = this.sprite;
	}

	public void OnDisable() {
		this.image.sprite = this._oldSprite;

		this._oldSprite = null;
	}
}

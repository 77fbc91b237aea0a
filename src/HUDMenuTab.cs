/*
 * One tab in the in-game menu's tab bar. Initialize copies the label, icon, menu and button name
 * from the tab definition and collapses the background to zero width. Each frame, Update brightens
 * and widens the tab while its menu is open, and dims and narrows it otherwise. It also hides the
 * label when the tab is under 50 units wide. Clicking the tab switches the in-game menu to this
 * tab's menu.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class HUDMenuTab : MonoBehaviour, IPointerClickHandler, IEventSystemHandler {
    /// <summary>
    /// Width factor from 0 to 1, applied to the background through the size property.
    /// </summary>
    protected float _size = 1f;
    public Image background;
    public ButtonText buttonText;
    public Image icon;
    public Text label;
    public MenuScreen menu;
    /// <summary>
    /// Full background width, captured in Initialize and used as the width at size 1.
    /// </summary>
    protected float _startWidth;

    public float GetMaxWidth() {
        return this._startWidth;
    }

    public float GetWidth() {
        // The width is the wider of the icon and the background, so a collapsed tab still reserves
        // the icon's width in the bar layout.
        return Mathf.Max(this.icon.rectTransform.rect.width, this.background.rectTransform.rect.width);
    }

    public void Initialize(IngameMenu.MenuTab tab) {
        this.label.text = tab.text;
        this.icon.sprite = tab.icon;
        // Captured before size is set to 0, so the uncollapsed width is what gets recorded.
        this._startWidth = this.background.rectTransform.rect.width;
        this.menu = tab.menu;
        this.size = 0f;
        this.buttonText.buttonName = tab.buttonName;
        this.buttonText.UpdateText();
    }

    public virtual void OnPointerClick(PointerEventData eventData) {
        // Switches only when the current menu belongs to the tab set and is not already this tab's
        // menu.
        if (Globals.GetInstance().GetDungeon().ingameMenu.IsCurrentMenuInTab() && (Globals.GetInstance().GetDungeon().ingameMenu.GetCurrentMenu() != this.menu)) {
            Globals.GetInstance().GetDungeon().ingameMenu.OpenMenu(this.menu);
        }
    }

    public void Update() {
        if (this.menu != null) {
            // The button prompt is hidden while the level is running, the in-game menu is open and
            // input comes from a joystick.
            if (((Globals.GetInstance().GetDungeon() != null) && Globals.GetInstance().GetDungeon().IsLevelStarted()) && (Globals.GetInstance().GetDungeon().ingameMenu.IsActive() && GameInput.IsJoystick())) {
                this.buttonText.gameObject.SetActive(false);
            } else {
                this.buttonText.gameObject.SetActive(true);
            }
            if (this.menu.gameObject.activeSelf) {
                Color color = this.icon.color;
                color.r = color.g = color.b = 1f;
                this.icon.color = color;
                if (this.size < 1f) {
                    // Grows at 4 per second of real time, so a collapsed tab reaches full width in
                    // 0.25 s; closing shrinks at the same rate.
                    this.size = Mathf.MoveTowards(this.size, 1f, 4f * RealTime.deltaTime);
                }
            } else {
                Color color2 = this.icon.color;
                color2.r = color2.g = color2.b = 0.5f;
                this.icon.color = color2;
                this.size = Mathf.MoveTowards(this.size, 0f, 4f * RealTime.deltaTime);
            }
            // Tests this object's own RectTransform, not the background's.
            if (base.gameObject.GetComponent<RectTransform>().rect.width < 50f) {
                this.label.gameObject.SetActive(false);
            } else {
                this.label.gameObject.SetActive(true);
            }
        }
    }

    public float size {
        get {
            return this._size;
        }
        set {
            // Resizes only on an actual change, so a tab at rest does not touch its layout.
            if (this._size != value) {
                this._size = value;
                this.background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, this._startWidth * this._size);
            }
        }
    }
}

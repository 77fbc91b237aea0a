/*
 * Each frame fills the Text on this object: in infinite-cooler mode it shows the score aligned
 * right, otherwise the world date string aligned left.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDDateDisplay : MonoBehaviour {
    protected Text _text;

    private void Start() {
        this._text = base.GetComponent<Text>();
    }

    private void Update() {
        if (Globals.GetInstance().IsInfiniteCooler()) {
            this._text.alignment = TextAnchor.UpperRight;
            // Appending string.Empty turns the score into its string form.
            this._text.text = Globals.GetInstance().score + string.Empty;
        } else {
            this._text.alignment = TextAnchor.UpperLeft;
            this._text.text = Globals.GetInstance().GetWorldDateString();
        }
    }
}

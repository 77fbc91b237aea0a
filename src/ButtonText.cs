/*
 * Shows the input icon for buttonName whenever GameInput reports an input change. The callback is
 * registered only while this component is enabled.
 */
using UnityEngine;

public class ButtonText : MonoBehaviour {
    public UnityEngine.UI.Text text;
    public string buttonName;

    public void OnEnable() {
        GameInput.RegisterInputChangeCallback(UpdateText);
    }

    public void OnDisable() {
        GameInput.UnregisterInputChangeCallback(UpdateText);
    }

    public void UpdateText() {
        text.text = GameInput.GetInstance().GetIcon(buttonName);
    }
}

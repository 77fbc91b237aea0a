/*
 * Static text line that runs its stored text through GameInput's control-text conversion, and runs
 * it again whenever the input scheme changes; the callback registered in Initialize is removed on
 * destroy.
 */
using UnityEngine; 
using UnityEngine.UI;

public class PopupLabel : PopupWidget {
	public Text label; 
	public string labelText = string.Empty;
	
	public override void Initialize(IMenu context) { 
		base.Initialize(context);
		GameInput.RegisterInputChangeCallback(UpdateText); 
	} 
	
	public void OnDestroy() {
		GameInput.UnregisterInputChangeCallback(UpdateText);
	}
	
	public void UpdateText() {
		label.text = GameInput.GetInstance().GetControlText(labelText);
	}
	
	public override Vector2 GetSize() {
		// Width is fixed at 512, while height follows the text's preferred height, so the row
		// grows with wrapped lines.
		return new Vector2(512.0f, label.preferredHeight);
	}
	
	public PopupLabel SetLabel(string text) { 
		labelText = text;
		UpdateText();
		return this; 
	} 
	
	public PopupLabel SetName(string widget_name) {
		widgetName = widget_name; 
		return this; 
	} 
	
	public PopupLabel SetAlignment(TextAnchor alignment) {
		label.alignment = alignment; 
		return this; 
	}
}

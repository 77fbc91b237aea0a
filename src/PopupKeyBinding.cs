/*
 * Button row that shows one key assignment and holds a binding object and a positive flag for its
 * callers; its background turns yellow when it is marked as conflicting.
 */
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.EventSystems;
 
public class PopupKeyBinding : PopupBaseButton<PopupKeyBinding> {
	public Text keyLabel; 
	public KeyCode key;
	 
	public object binding; 
	
	public bool isPositive;
	 
	public Image bindingBackground; 
	
	protected Color bindingBackgroundColor;
	
	public override void Initialize(IMenu context) { 
		// The initial background colour is saved before base setup so that MarkAsUnconflicted can
		// restore it.
		bindingBackgroundColor = bindingBackground.color;

		base.Initialize(context);
	}
	 
	public PopupKeyBinding SetBinding(object val) { 
		binding = val; 
		return this; 
	} 
	 
	public PopupKeyBinding SetIsPositive(bool val) { 
		isPositive = val; 
		return this; 
	}
	 
	public PopupKeyBinding SetKey(KeyCode new_key) {
		key = new_key;
		keyLabel.text = key.ToString();
		return this;
	}
	
	public void MarkAsUnconflicted() {
		bindingBackground.color = bindingBackgroundColor;
	}
	
	public void MarkAsConflicted() {
		Color background_color = Color.yellow;
		// Keeps the original alpha, so marking a conflict changes only the hue.
		background_color.a = bindingBackgroundColor.a;
		bindingBackground.color = background_color;
	}
}

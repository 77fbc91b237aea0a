/*
 * Base popup row that holds its menu context, hotkey and name. By default it takes its size from
 * its RectTransform, has no value and does not handle key presses.
 */
using UnityEngine; 
 
public class PopupWidget : GameInputReceiver { 
	protected IMenu _context; 
	 
	public string hotkey; 
	public string widgetName = string.Empty;
	 
	public virtual Vector2 GetSize() {
		return (transform as RectTransform).rect.size;
	}
	
	public virtual void Initialize(IMenu context) {
		_context = context; 
	}
	 
	public virtual object GetValue() { 
		return null; 
	} 
	 
	public virtual bool OnKeyPress() { 
		return false;
	} 
}

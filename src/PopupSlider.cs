/*
 * Integer slider widget whose changes, whether from the slider itself, from SetValue or from
 * input, reach the registered callbacks clamped to minValue..maxValue. The weapon-cycle buttons
 * jump by a step sized to the range, and the horizontal axis nudges the value by one with repeats
 * that speed up. Update counts both repeat timers down in real time.
 */
using UnityEngine; 
using UnityEngine.UI;
using UnityEngine.Events;
 
public class PopupSlider : SelectablePopupWidget {
	public delegate void SliderCallback(PopupSlider slider, int value);
	
	public Slider slider;
	 
	public int minValue; 
	public int maxValue; 
	 
	protected float _nextScrollTime;
	protected float _nextClickTime;
	
	protected int _scrolls;
	
	protected SliderCallback _onChange;
	 
	public override void Initialize(IMenu context) { 
		base.Initialize(context);

		slider.onValueChanged.AddListener(OnChange);
	}

 
	public void OnChange(float value) {
		if (_onChange != null) {
			_onChange(this, (int)Mathf.Clamp(value, minValue, maxValue));
		}
	}
	 
	public PopupSlider AddCallback(SliderCallback slider_callback) {
		_onChange += slider_callback;
		// A new callback is called at once with the current value, so the listener starts in sync.
		slider_callback(this, (int)GetValue());
		return this;
	}
	 
	public PopupSlider SetRange(int min, int max) { 
		minValue = min; 
		maxValue = max; 

		slider.minValue = min;
		slider.maxValue = max;
		
		return this; 
	} 
	 
	public PopupSlider SetValue(int new_value) { 
		// When min equals max, for example when both are still 0 before SetRange, SetValue does
		// nothing.
		if (minValue == maxValue) { 
			return this; 
		} 
		 
		slider.value = new_value;
		
		// Reads the value back after the slider has applied its own limits.
		OnChange(slider.value);
		
		return this;
	} 

	public override object GetValue() { 
		return (int)Mathf.Clamp(slider.value, minValue, maxValue); 
	} 
	
	public PopupSlider SetName(string widget_name) {
		widgetName = widget_name; 
		return this; 
	} 
	 
	public override bool HandleInput() {
		if (GameInput.GetInstance().GetButtonDown("Next Weapon")) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveSliderSound, "user_input");
			
			int step = 10;
			// The step grows with the range: a range of 150 steps by 10, 500 by 100, 5000 by 1000
			// and 50000 by 10000.
			int range = Mathf.Abs((int)(slider.maxValue - slider.minValue));
			
			if (range >= 20000) {
				step = 10000;
			} else if (range >= 2000) {
				step = 1000;
			} else if (range >= 200) {
				step = 100;
			}
		
			_scrolls = 0;
			SetValue((int)GetValue() + step);
			return true;
		} else if (GameInput.GetInstance().GetButtonDown("Previous Weapon")) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveSliderSound, "user_input");
			
			int step = 10;
			int range = Mathf.Abs((int)(slider.maxValue - slider.minValue));
			
			if (range >= 20000) {
				step = 10000;
			} else if (range >= 2000) {
				step = 1000;
			} else if (range >= 200) {
				step = 100;
			}
		
			_scrolls = 0;
			SetValue((int)GetValue() - step);
			return true;
		}
		
		if (Mathf.Abs(GameInput.GetInstance().GetAxisRaw("Horizontal")) > 0.5f) { 
			if (_nextScrollTime == 0.0f) { 
				int old_value = (int)GetValue(); 
				int direction = (int)Mathf.Sign(GameInput.GetInstance().GetAxisRaw("Horizontal"));
				 
				SetValue((int)GetValue() + direction); 
				 
				_scrolls++;
				_nextScrollTime = GameInput.GetInstance().scrollTime / _scrolls;
				
				if (_nextClickTime <= 0.0f) {
					// The click sound repeats no faster than once every 0.075 s, and it plays only
					// if the value really changed, so pushing against either end is silent.
					_nextClickTime = Mathf.Max(_nextScrollTime, 0.075f);
					
					if ((int)GetValue() != old_value) {
						Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveSliderSound, "user_input");
					}
				}
			} 
			
			return true;
		} else { 
			_nextClickTime = 0.0f;
			_nextScrollTime = 0.0f; 
			_scrolls = 0; 
		}
		
		return false;
	} 
	
	public void Update() {
		// Timers count down in real time and stop at zero, which is the ready state that
		// HandleInput checks for.
		if (_nextScrollTime > 0.0f) { 
			_nextScrollTime -= RealTime.deltaTime; 
			 
			if (_nextScrollTime <= 0.0f) { 
				_nextScrollTime = 0.0f; 
			} 
		} 
		if (_nextClickTime > 0.0f) { 
			_nextClickTime -= RealTime.deltaTime; 
			 
			if (_nextClickTime <= 0.0f) { 
				_nextClickTime = 0.0f; 
			} 
		} 
	} 
}

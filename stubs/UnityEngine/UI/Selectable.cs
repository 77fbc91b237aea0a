// Stand-in for the Unity engine (not Unity): UI controls (slider, input field, scroll view) and canvas groups, which keep their values.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float>
		{
		}

		public bool wholeNumbers;
		public SliderEvent onValueChanged = new SliderEvent();
		protected float _minValue;
		protected float _maxValue = 1f;
		protected float _value;

		public float minValue
		{
			get { return _minValue; }
			set { _minValue = value; Set(_value); }
		}

		public float maxValue
		{
			get { return _maxValue; }
			set { _maxValue = value; Set(_value); }
		}

		// Kept within minValue..maxValue (whole if wholeNumbers); a change calls onValueChanged.
		public float value
		{
			get { return _value; }
			set { Set(value); }
		}

		protected void Set(float input)
		{
			float newValue = Mathf.Clamp(input, _minValue, _maxValue);
			if (wholeNumbers)
			{
				newValue = Mathf.Round(newValue);
			}
			if (newValue == _value)
			{
				return;
			}
			_value = newValue;
			onValueChanged.Invoke(newValue);
		}
	}

	public class InputField : Selectable
	{
		public class OnChangeEvent : UnityEvent<string>
		{
		}

		public OnChangeEvent onValueChange = new OnChangeEvent();
		protected string _text = "";
		protected int _characterLimit;

		// Cut to characterLimit (0 = no limit); a change calls onValueChange.
		public string text
		{
			get { return _text; }
			set
			{
				string newText = value ?? "";
				if (_characterLimit > 0 && newText.Length > _characterLimit)
				{
					newText = newText.Substring(0, _characterLimit);
				}
				if (newText == _text)
				{
					return;
				}
				_text = newText;
				onValueChange.Invoke(_text);
			}
		}

		public int characterLimit
		{
			get { return _characterLimit; }
			set { _characterLimit = value; text = _text; }
		}
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public float scrollSensitivity = 1f;
		public Vector2 velocity;
		public Vector2 normalizedPosition;

		// As in Unity, the wheel moves the content by scrollSensitivity per step (up on the wheel shows what is above).
		public void OnScroll(PointerEventData data)
		{
			if (content != null)
			{
				Vector2 delta = data.scrollDelta;
				delta.y *= -1f;
				content.anchoredPosition += delta * scrollSensitivity;
			}
		}

		public void StopMovement()
		{
			velocity = Vector2.zero;
		}
	}
}

namespace UnityEngine
{
	public class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}
}

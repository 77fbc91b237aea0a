using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Vertical menu of popup widgets, each made from the template of its type under
/// templateContainer. Build it with Activate, Clear, AddWidget and FinalizeMenu. The selected
/// widget holds this menu's input focus; with a gamepad the Vertical axis moves the selection,
/// and a widget's hotkey presses it.
/// </summary>
public class Menu : GameInputReceiver, IMenu
{
	public delegate void Callback();

	public GameObject templateContainer;
	public GameObject widgetContainer;
	public ScrollRect scrollView;

	public List<PopupWidget> widgets;
	public List<SelectablePopupWidget> selectableWidgets;

	public Callback onSelectionMoved;
	/// <summary>
	/// When set, moving down from the last widget calls this instead of wrapping to the first.
	/// </summary>
	public Callback onSelectionMovedOffBottom;
	/// <summary>
	/// When set, moving up from the first widget calls this instead of wrapping to the last.
	/// </summary>
	public Callback onSelectionMovedOffTop;

	protected bool _active = false;
	protected float _nextScrollTime;

	public static void PlayDefaultSelectionMoveSound()
	{
		Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
	}

	public virtual void Initialize()
	{
		widgets = new List<PopupWidget>();
		selectableWidgets = new List<SelectablePopupWidget>();
	}

	/// <summary>
	/// Shows the menu and makes it an input focus root. Its widgets stay until Clear.
	/// </summary>
	public void Activate()
	{
		if (_active)
		{
			return;
		}
		_active = true;
		gameObject.SetActive(true);
		GameInput.GetInstance().RegisterInputFocusRoot(this);
	}

	public void Deactivate()
	{
		if (!_active)
		{
			return;
		}
		_active = false;
		GameInput.GetInstance().UnregisterInputFocusRoot(this);
		gameObject.SetActive(false);
	}

	public bool IsActive()
	{
		return _active;
	}

	/// <summary>
	/// Drops the selection and destroys every widget.
	/// </summary>
	public void Clear()
	{
		SelectItem(null);
		foreach (PopupWidget widget in widgets)
		{
			// Hidden now, as Destroy waits for the end of the frame.
			widget.gameObject.SetActive(false);
			Destroy(widget.gameObject);
		}
		widgets.Clear();
		selectableWidgets.Clear();
	}

	/// <summary>
	/// Copies the template of type T (the one named name, when given) into widgetContainer and
	/// initializes it with this menu.
	/// </summary>
	public T AddWidget<T>(string name = "") where T : PopupWidget
	{
		T template = null;
		foreach (T candidate in templateContainer.GetComponentsInChildren<T>(true))
		{
			if (name == string.Empty || candidate.gameObject.name == name)
			{
				template = candidate;
				break;
			}
		}
		GameObject obj = Instantiate(template.gameObject);
		obj.transform.SetParent(widgetContainer.transform, false);
		obj.transform.localScale = template.transform.localScale;
		obj.transform.localPosition = template.transform.localPosition;
		obj.transform.localRotation = template.transform.localRotation;
		obj.SetActive(true);

		T widget = obj.GetComponent<T>();
		widget.Initialize(this);
		widgets.Add(widget);
		if (widget is SelectablePopupWidget)
		{
			selectableWidgets.Add(widget as SelectablePopupWidget);
		}
		return widget;
	}

	/// <summary>
	/// Lays the widgets out once they are all added and their contents are set.
	/// </summary>
	public void FinalizeMenu()
	{
		Reposition();
	}

	/// <summary>
	/// Stacks the widgets top-down by their heights and returns the total height. For example,
	/// widgets 24, 8 and 24 high sit at y 0, -24 and -32, and 56 is returned.
	/// </summary>
	public virtual float Reposition()
	{
		float height = 0f;
		foreach (PopupWidget widget in widgets)
		{
			Vector3 pos = widget.transform.localPosition;
			pos.y = -height;
			widget.transform.localPosition = pos;
			height += widget.GetSize().y;
		}
		if (scrollView != null)
		{
			// The content is never shorter than the viewport.
			float view_height = (scrollView.transform as RectTransform).rect.height;
			scrollView.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(height, view_height));
		}
		return height;
	}

	public PopupWidget GetWidgetByName(string widget_name)
	{
		foreach (PopupWidget widget in widgets)
		{
			if (widget.widgetName == widget_name)
			{
				return widget;
			}
		}
		return null;
	}

	/// <summary>
	/// The value of the named widget, or null when there is no such widget.
	/// </summary>
	public object GetValue(string widget_name)
	{
		PopupWidget widget = GetWidgetByName(widget_name);
		if (widget == null)
		{
			return null;
		}
		return widget.GetValue();
	}

	public ScrollRect GetScrollView()
	{
		return scrollView;
	}

	public SelectablePopupWidget GetSelectedWidget()
	{
		return GetFocusItem() as SelectablePopupWidget;
	}

	/// <summary>
	/// Gives the widget this menu's focus, which highlights it, and scrolls it into view. Null
	/// clears the selection.
	/// </summary>
	public void SelectItem(SelectablePopupWidget widget)
	{
		SetInputFocus(widget);
		if (widget != null)
		{
			ScrollToShow(widget);
		}
	}

	/// <summary>
	/// With a gamepad the first selectable widget is selected; with mouse and keyboard nothing is.
	/// </summary>
	public void SelectIfJoystick()
	{
		if (GameInput.IsJoystick() && selectableWidgets.Count > 0)
		{
			SelectItem(selectableWidgets[0]);
		}
	}

	public void ResetScroll()
	{
		if (scrollView == null)
		{
			return;
		}
		scrollView.content.transform.localPosition = Vector3.zero;
		scrollView.StopMovement();
	}

	/// <summary>
	/// Moves the content just enough to bring the widget fully into the viewport, whose top is y 0
	/// and bottom is minus its height.
	/// </summary>
	public void ScrollToShow(SelectablePopupWidget widget)
	{
		if (scrollView == null)
		{
			return;
		}
		float view_height = (scrollView.transform as RectTransform).rect.height;
		Bounds rel_bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scrollView.transform, widget.transform);
		float offset = 0f;
		if (rel_bounds.max.y > 0)
		{
			offset = -rel_bounds.max.y;
		}
		else if (rel_bounds.min.y < -view_height)
		{
			offset = -view_height - rel_bounds.min.y;
		}
		scrollView.content.transform.localPosition += new Vector3(0, offset, 0);
	}

	/// <summary>
	/// Runs after the selected widget had its turn: hotkeys first, then gamepad movement, which
	/// repeats every scrollTime while the stick is held.
	/// </summary>
	public override bool HandleInput()
	{
		if (_nextScrollTime > 0)
		{
			_nextScrollTime -= RealTime.deltaTime;
			if (_nextScrollTime < 0)
			{
				_nextScrollTime = 0;
			}
		}

		// Copied, as a pressed widget may rebuild the menu.
		foreach (PopupWidget widget in new List<PopupWidget>(widgets))
		{
			if (!string.IsNullOrEmpty(widget.hotkey) && GameInput.GetInstance().GetButtonDown(widget.hotkey))
			{
				if (widget.OnKeyPress())
				{
					return true;
				}
			}
		}

		if (!GameInput.IsJoystick())
		{
			return false;
		}

		float vertical = GameInput.GetInstance().GetAxisRaw("Vertical");
		if (vertical < -0.5f || vertical > 0.5f)
		{
			if (_nextScrollTime == 0)
			{
				MoveSelection(vertical < 0 ? 1 : -1);
				_nextScrollTime = GameInput.GetInstance().scrollTime;
			}
			return true;
		}
		_nextScrollTime = 0;
		return false;
	}

	/// <summary>
	/// Moves the selection by one selectable widget, wrapping at the ends unless the matching
	/// off-top/off-bottom callback is set. With nothing selected, down picks the first and up the
	/// last.
	/// </summary>
	protected void MoveSelection(int direction)
	{
		if (selectableWidgets.Count == 0)
		{
			return;
		}
		int index = selectableWidgets.IndexOf(GetSelectedWidget());
		if (index < 0)
		{
			index = (direction > 0) ? 0 : selectableWidgets.Count - 1;
		}
		else
		{
			index += direction;
		}

		if (index >= selectableWidgets.Count)
		{
			if (onSelectionMovedOffBottom != null)
			{
				onSelectionMovedOffBottom();
				return;
			}
			index = 0;
		}
		else if (index < 0)
		{
			if (onSelectionMovedOffTop != null)
			{
				onSelectionMovedOffTop();
				return;
			}
			index = selectableWidgets.Count - 1;
		}

		SelectItem(selectableWidgets[index]);
		if (onSelectionMoved != null)
		{
			onSelectionMoved();
		}
	}
}

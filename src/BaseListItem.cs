/*
 * One row of a BaseList, bound to one data item. Initialize attaches the row to its list and item,
 * runs the _Initialize hook on first use only, clears the highlight and redraws through
 * UpdateText. UpdateText skips work while the row is uninitialized, culled or empty, and otherwise
 * calls the overridable _UpdateText. Pointer events go back to the list: enter and exit select or
 * clear the row when no joystick is in use, clicks reach onItemClicked, and scrolling passes to
 * the list's ScrollRect. CleanUp drops the list and item when the row returns to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BaseListItem<TItem> : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IScrollHandler, IPointerClickHandler, IDragHandler {
	protected BaseList<TItem> _context;
	protected TItem _item;
	public GameObject border;
	protected bool _initialized;
	/// <summary>
	/// Mirrors the border Image's cull state; culled rows skip redraws.
	/// </summary>
	protected bool _culled;

	protected bool _dirty;

	public void Initialize(BaseList<TItem> context, TItem item) {
		_context = context;
		_item = item;
		if (!_initialized) {
			_Initialize();
			_initialized = true;
		}
		border.SetActive(true);
		OnSelect(false);
		UpdateText();
	}

	public void Awake() {
		if (border != null) {
			// Requires the border to carry an Image whose cull changes drive OnCullChange.
			border.GetComponent<Image>().onCullStateChanged.AddListener(OnCullChange);
		}
	}

	public void OnCullChange(bool culled) {
		// Pooled rows, whose context was cleared by CleanUp, ignore cull changes.
		if (_context == null) {
			return;
		}
		if (culled != _culled) {
			_culled = culled;
			if (gameObject.activeInHierarchy) {
				UpdateText();
				// A row coming back into view is redrawn and post-processed again by the list.
				if (!_culled && _context.postProcessCallback != null) {
					_context.postProcessCallback(this);
				}
			}
		}
	}

	// override this
	protected virtual void _Initialize() {
	}

	public void OnDragStart() {
		OnHover(false);
	}

	public void OnHover(bool over) {
		if (GameInput.IsJoystick()) {
			return;
		}
		if (over) {
			_context.SelectItem(this);
		}
		else {
			_context.SelectItem(null);
		}
	}

	public void OnSelect(bool selected) {
		// Selection is shown only through the border's alpha, 1 or 0, keeping its color.
		Color c = border.GetComponent<Image>().color;
		if (selected) {
			c.a = 1f;
		}
		else {
			c.a = 0;
		}
		border.GetComponent<Image>().color = c;
	}

	public void OnClick(PointerEventData.InputButton button) {
		_context.OnItemClicked(this, button);
	}
	
	public TItem GetItem() {
		return _item;
	}

	public BaseList<TItem> GetContext() {
		return _context;
	}

	public void UpdateText() {
		if (!_initialized) {
			return;
		}
		if (_culled) {
			return;
		}
		if (_item == null) {
			return;
		}
		_UpdateText();
	}

	public void OnEnable() {
		// Redraws whenever the input device changes.
		GameInput.RegisterInputChangeCallback(UpdateText);
	}

	public void OnDisable() {
		GameInput.UnregisterInputChangeCallback(UpdateText);
	}

	// override this
	protected virtual void _UpdateText() {
	}

	public virtual void OnPointerClick(PointerEventData eventData) {
		OnClick(eventData.button);
	}

	public virtual void OnPointerEnter(PointerEventData eventData) {
		OnHover(true);
	}

	public virtual void OnPointerExit(PointerEventData eventData) {
		OnHover(false);
	}

	public void OnScroll(PointerEventData data) {
		_context.scrollView.OnScroll(data);
	}

	/// <summary>
	/// Dragging clears the hover selection.
	/// </summary>
	public void OnDrag(PointerEventData data) {
		OnHover(false);
	}

	public void CleanUp() {
		_context = null;
		_item = default(TItem);
	}
}

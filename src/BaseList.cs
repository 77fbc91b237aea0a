/*
 * A generic scrolling list that turns the data returned by the overridable GetItems into row
 * objects cloned from itemTemplate and reused through a pool. Refresh returns all rows to the
 * pool, optionally sorts the data with itemSortFunction and adds one row per item. RepositionItems
 * then stacks the rows cellSize apart and sizes the scroll content. Selection is held in both
 * _selectedItem and _selectedIndex: rows select themselves on mouse hover, and HandleInput moves
 * the index by joystick with wraparound, paging and a repeat delay. Initialize must run before
 * Refresh, AddItem or Clear, because it creates the pool, the row list and the lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BaseList<TItem> : GameInputReceiver {
	public delegate int SortCallback(TItem a, TItem b);
	public delegate void ItemHoverCallback(BaseListItem<TItem> list_item, bool hover);
	public delegate void ItemClickedCallback(BaseListItem<TItem> list_item, PointerEventData.InputButton button);
	public delegate void ListProcessCallback(BaseListItem<TItem> list_item);

	public ListProcessCallback postProcessCallback;
	public ItemClickedCallback onItemClicked;
	public ItemHoverCallback onItemHover;
	public GameObject itemTemplate;
	/// <summary>
	/// Active rows in display order; _selectedIndex indexes into this list.
	/// </summary>
	protected List<BaseListItem<TItem>> _items;
	public GameObject emptyText;
	public ScrollRect scrollView;
	public Text listName;
	protected BaseListItem<TItem> _selectedItem;
	/// <summary>
	/// Maps each data item to its row. If GetItems returns the same item twice, the later row
	/// replaces the earlier one here while both stay in _items.
	/// </summary>
	protected Dictionary<TItem, BaseListItem<TItem>> _itemLookup;
	/// <summary>
	/// Hidden rows kept for reuse instead of being destroyed.
	/// </summary>
	protected List<BaseListItem<TItem>> _pool;
	protected float _nextScrollTime;
	protected bool _refreshView;
	
	/// <summary>
	/// -1 means no selection.
	/// </summary>
	protected int _selectedIndex = -1;
	/// <summary>
	/// Vertical spacing between rows, also the divisor in GetItemsPerPage.
	/// </summary>
	public float cellSize = 24f;
	public SortCallback itemSortFunction;

	protected Coroutine _refreshCoroutine;
	protected bool _updateCull = false;

	public virtual void Activate() {
		if (scrollView != null) {
			// Scrolls back to the top and drops the selection before rebuilding.
			scrollView.normalizedPosition = Vector2.zero;
			scrollView.content.transform.localPosition = Vector3.zero;
		}
		_selectedIndex = -1;
		Refresh();
		if (scrollView != null) {
			scrollView.StopMovement();
		}
	}

	public virtual void Deactivate() {
		if (scrollView != null) {
			scrollView.normalizedPosition = Vector2.zero;
			scrollView.StopMovement();
		}
		Clear();
	}

	public virtual void Initialize() {
		// pool items
		_pool = new List<BaseListItem<TItem>>();
		_items = new List<BaseListItem<TItem>>();
		_itemLookup = new Dictionary<TItem, BaseListItem<TItem>>();
		// The template stays hidden and serves only as the source for clones.
		itemTemplate.gameObject.SetActive(false);

		if (scrollView != null) {
			// Each scroll-wheel step moves one template row height.
			scrollView.scrollSensitivity = (itemTemplate.transform as RectTransform).rect.height;
		}
	}

	// override this
	public virtual bool HasItems() {
		// Returning false makes Refresh show the empty text without calling GetItems.
		return false;
	}

	// override this
	public virtual string GetListName() {
		return string.Empty;
	}

	// override this
	public virtual List<TItem> GetItems() {
		return new List<TItem>();
	}

	public void Refresh() {
		Clear();
		UpdateTitle();
		if (!HasItems()) {
			UpdateEmptyText();
			return;
		}
		List<TItem> items = GetItems();
		// With no itemSortFunction the items keep the order GetItems returned.
		if (itemSortFunction != null) {
			items.Sort(SortItems);
		}
		foreach (TItem item in items) {
			AddItem(item);
		}
		UpdateEmptyText();
		RepositionItems();
	}

	public void ResortItems() {
		if (itemSortFunction != null) {
			// Reorders _items only; the rows do not move on screen until RepositionItems runs.
			_items.Sort(SortListItems);
		}
	}

	public void UpdateTitle() {
		if (listName != null) {
			listName.text = GetListName();
		}
	}

	public int SortItems(TItem a, TItem b) {
		if (itemSortFunction != null)
			return itemSortFunction(a, b);
		else
			return 0;
	}

	public int SortListItems(BaseListItem<TItem> a, BaseListItem<TItem> b) {
		if (itemSortFunction != null)
			return itemSortFunction(a.GetItem(), b.GetItem());
		else
			return 0;
	}

	public void RepositionItems() {
		// Row i is placed at y = -i * cellSize. With cellSize 24 and three rows, they sit at 0,
		// -24 and -48, and a height of 72 goes to UpdateScrollSize.
		float curr_height = 0f;
		foreach (BaseListItem<TItem> item in _items) {
			Vector3 pos = item.gameObject.transform.localPosition;
			pos.y = -curr_height;
			item.gameObject.transform.localPosition = pos;
			curr_height += cellSize;
		}
		// The callback runs only after every row has its final position.
		for(int i=0; i < _items.Count; i++) {
			if (postProcessCallback != null) {
				postProcessCallback(_items[i]);
			}
		}
		UpdateScrollSize(curr_height);
		// Rows may have changed, so the joystick selection is re-applied to the current index.
		if (GameInput.IsJoystick() && HasFocus()) {
			UpdateSelectionFromIndex();
		}
		UpdateEmptyText();
		UpdateTitle();
		_updateCull = true;
	}

	public void Update() {
		if(_updateCull) {
			_updateCull = false;
		}
	}

	public void UpdateScrollSize(float height) {
		if (scrollView != null) {
			float view_height = (scrollView.transform as RectTransform).rect.height;
			// The content is never shorter than the viewport. For example, 72 of rows in a
			// 200-high view gives content height 200, and no constraint is applied.
			height = Mathf.Max(height, view_height);
			scrollView.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

			if (height > view_height) {
				ConstrainScrollView();
			}
		}
	}

	public void UpdateEmptyText() {
		if (emptyText != null) {
			if (_items.Count == 0) {
				emptyText.SetActive(true);
			} else {
				emptyText.SetActive(false);
			}
		}
	}

	public BaseListItem<TItem> GetListItemForItem(TItem item) {
		// Returns null for data that has no active row.
		if (_itemLookup.ContainsKey(item)) {
			return _itemLookup[item];
		}
		return null;
	}

	/// <summary>
	/// Hides the row, clears it and pools it. The remaining rows keep their positions until
	/// RepositionItems runs.
	/// </summary>
	public void RemoveItem(BaseListItem<TItem> list_item) {
		_items.Remove(list_item);
		_itemLookup.Remove(list_item.GetItem());
		list_item.gameObject.SetActive(false);
		list_item.CleanUp();
		_pool.Add(list_item);
	}

	public BaseListItem<TItem> AddItem(TItem item) {
		BaseListItem<TItem> list_item = null;
		GameObject obj = null;
		// Reuses a pooled row if one exists, otherwise clones the template. The clone is parented
		// to the scroll content, or to the template's parent, and copies the template's local
		// transform.
		if (_pool.Count == 0) {
			obj = GameObject.Instantiate(itemTemplate);
			if (scrollView != null) {
				obj.transform.SetParent(scrollView.content.transform, false);
			}
			else {
				obj.transform.SetParent(itemTemplate.transform.parent, false);
			}
			obj.transform.localScale = itemTemplate.transform.localScale;
			obj.transform.localPosition = itemTemplate.transform.localPosition;
			obj.transform.localRotation = itemTemplate.transform.localRotation;
			list_item = obj.GetComponent<BaseListItem<TItem>>();
		}
		else {
			// Takes the row from the front of the pool.
			list_item = _pool[0];
			_pool.RemoveAt(0);
			obj = list_item.gameObject;
		}
		obj.SetActive(true);
		list_item.Initialize(this, item);
		_items.Add(list_item);
		_itemLookup[item] = list_item;
		if (scrollView != null) {
			(obj.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scrollView.content.rect.width);
		}
		return list_item;
	}

	public void UpdateSelectionFromIndex() {
		if (_selectedIndex >= 0) {
			if (_selectedIndex >= _items.Count) {
				_selectedIndex = _items.Count - 1;
			}

			if (_items.Count > 0) {
				SelectItem(_items[_selectedIndex]);
			}
			else {
				SelectItem(null);
			}
		}
		else {
			SelectItem(null);
		}
	}

	public void Clear() {
		// Stops any running refresh coroutine so it cannot add rows after the clear.
		if (_refreshCoroutine != null) {
			StopCoroutine(_refreshCoroutine);
		}
		foreach (BaseListItem<TItem> item in _items) {
			item.gameObject.SetActive(false);
			item.CleanUp();
			_pool.Add(item);
		}
		// Tells clippable UI elements under this object to recompute their 2D mask clipping after
		// the rows are hidden.
		UnityEngine.UI.MaskUtilities.Notify2DMaskStateChanged(this);
		_items.Clear();
		_itemLookup.Clear();
	}

	public void OnItemClicked(BaseListItem<TItem> item, PointerEventData.InputButton button) {
		if (onItemClicked != null) {
			onItemClicked(item, button);
		}
	}

	public override void OnLoseFocus() {
		// SelectItem(null) sets the index to -1, so it is saved and restored so that regaining
		// focus resumes at the same row.
		int idx = _selectedIndex;
		_nextScrollTime = 0f;
		SelectItem(null);
		_selectedIndex = idx;
	}

	public override void OnReceiveFocus() {
		// With no previous position, selection starts at the first row.
		if (_selectedIndex < 0) {
			_selectedIndex = 0;
		}
		_nextScrollTime = 0f;
		OnInputUpdate();
	}

	public override bool HandleInput() {
		if (_nextScrollTime > 0) {
			_nextScrollTime -= RealTime.deltaTime;
			if (_nextScrollTime < 0) {
				_nextScrollTime = 0;
			}
		}

		if (!GameInput.GetInstance().joystickActive) {
			return false;
		}

		// Pages down by GetItemsPerPage, clamped to the last row, and wraps to the first row only
		// when already on the last. For example, with 30 rows and 8 per page, index 25 goes to 29,
		// then to 0.
		if (GameInput.GetInstance().GetButtonDown("Next Weapon")) {
			if (_selectedIndex >= _items.Count - 1) {
				_selectedIndex = 0;
			}
			else {
				_selectedIndex += GetItemsPerPage();
				if (_selectedIndex > _items.Count - 1) {
					_selectedIndex = _items.Count - 1;
				}
			}
			UpdateSelectionFromIndex();
		}
		else if (GameInput.GetInstance().GetButtonDown("Previous Weapon")) {
			// Pages up the same way: it clamps at 0 and wraps to the last row only when already on
			// the first.
			if (_selectedIndex <= 0) {
				_selectedIndex = _items.Count - 1;
			}
			else {
				_selectedIndex -= GetItemsPerPage();
				if (_selectedIndex < 0) {
					_selectedIndex = 0;
				}
			}
			UpdateSelectionFromIndex();
		}
		else if (GameInput.GetInstance().GetAxisRaw("Vertical") < -0.5f) {
			// One step per scrollTime while the stick is held; the dead zone resets the timer.
			if (_nextScrollTime == 0) {
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, "user_input");
				_selectedIndex += 1;
				if (_selectedIndex >= _items.Count) {
					_selectedIndex = 0;
				}
				UpdateSelectionFromIndex();
				_nextScrollTime = GameInput.GetInstance().scrollTime;
			}
		}
		else if (GameInput.GetInstance().GetAxisRaw("Vertical") > 0.5f) {
			if (_nextScrollTime == 0) {
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().moveCursorSound, string.Empty);
				_selectedIndex -= 1;
				if (_selectedIndex < 0) {
					_selectedIndex = _items.Count - 1;
				}
				UpdateSelectionFromIndex();
				_nextScrollTime = GameInput.GetInstance().scrollTime;
			}
		}
		else {
			_nextScrollTime = 0;
		}

		// Joystick buttons act as clicks on the selected row: Accept acts as a left click and the
		// alternate button as a right click, both reaching onItemClicked.
		if (_selectedItem != null) {
			if (GameInput.GetInstance().GetButtonDown("Accept")) {
				_selectedItem.OnClick(PointerEventData.InputButton.Left);
			}
			else if (GameInput.GetInstance().GetButtonDown("Alternate Menu Function")) {
				_selectedItem.OnClick(PointerEventData.InputButton.Right);
			}
		}

		return false;
	}

	public void OnInputUpdate() {
		if (GameInput.IsJoystick()) {
			if (HasFocus()) {
				UpdateSelectionFromIndex();
			}
		}
		else {
			SelectItem(null);
		}
	}

	public int GetItemsPerPage() {
		if (scrollView == null) {
			return 0;
		}
		// Counts whole rows that fit in the viewport; a 200-high view with cellSize 24 gives 8.
		return Mathf.FloorToInt((scrollView.transform as RectTransform).rect.height / cellSize);
	}

	public void OnEnable() {
		GameInput.RegisterInputChangeCallback(OnInputUpdate);
	}

	public void OnDisable() {
		GameInput.UnregisterInputChangeCallback(OnInputUpdate);
	}

	public void SelectItem(BaseListItem<TItem> item) {
		// Unhighlights and reports the previous row before taking the new one. The index comes
		// from IndexOf, which gives -1 for null.
		if (_selectedItem != null) {
			_selectedItem.OnSelect(false);
			if (onItemHover != null) {
				onItemHover(_selectedItem, false);
			}
			_selectedItem = null;
		}
		_selectedItem = item;
		_selectedIndex = -1;
		if (_selectedItem != null)
        {
			_selectedIndex = _items.IndexOf(item);
			_selectedItem.OnSelect(true);
			if (onItemHover != null) {
				onItemHover(_selectedItem, true);
			}
			// The selected row is scrolled into view only while a joystick is active.
			if (GameInput.GetInstance().joystickActive) {
				ScrollToShow(_selectedItem);
			}
		}
	}

	public void ScrollToShow(BaseListItem<TItem> item) {
		if (scrollView == null) {
			return;
		}
		// if we don't need to scroll, then don't do it
		Bounds rel_bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scrollView.transform, item.transform);
		float offset = 0f;
		// Bounds are in the viewport's space, with 0 at its top and -height at its bottom. A row
		// poking above the top moves the content down by the overshoot. A row below the bottom
		// moves it up, so in a 200-high view a row with min.y -230 gives an offset of 30.
		if (rel_bounds.max.y > 0) {
			offset = -rel_bounds.max.y;
		}
		else if (rel_bounds.min.y < -(scrollView.transform as RectTransform).rect.height) {
			offset = -(scrollView.transform as RectTransform).rect.height - rel_bounds.min.y;
		}
		scrollView.content.transform.localPosition += new Vector3(0, offset, 0);
		ConstrainScrollView();
	}

	/// <summary>
	/// Stops the content from scrolling past its bottom. For example, with content 300, view 200
	/// and content y 150, y plus the view height is 350, which exceeds 300 by 50, so y drops to
	/// 100.
	/// </summary>
	public void ConstrainScrollView() {
		if (scrollView == null) {
			return;
		}
		float constraint_offset = 0f;
		// bottom
		if (scrollView.content.rect.height > (scrollView.transform as RectTransform).rect.height) {
			if (scrollView.content.transform.localPosition.y + (scrollView.transform as RectTransform).rect.height > scrollView.content.rect.height) {
				constraint_offset = scrollView.content.transform.localPosition.y + (scrollView.transform as RectTransform).rect.height - scrollView.content.rect.height;
				scrollView.content.transform.localPosition += new Vector3(0, -constraint_offset, 0);
			}
		}
	}
}

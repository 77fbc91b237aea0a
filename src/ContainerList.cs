/*
 * Shows a Container's visible items as a list, optionally limited to one item category.
 * SetContainer subscribes to the container's onItemDirty, so single rows are added, updated or
 * removed as items change. GetItems rebuilds from a filtered copy during a full refresh. Rows sort
 * by name, by category then name, or by an override.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
public class ContainerList : BaseList<BaseItem> {
	// ItemList
	public Text categoryText;
	protected Container _container;
	public override void Deactivate() {
		SetContainer(null);
		base.Deactivate();
	}
	/// <summary>
	/// Also rewrites the category header text on each rebuild.
	/// </summary>
	public override List<BaseItem> GetItems() {
		categoryText.text = BaseItem.GetTextForItemCategory(currentCategory, true);
		var lootableItems = new List<BaseItem>(_container.GetItems());
		ProcessItems(lootableItems);
		return lootableItems;
	}
	/// <summary>
	/// Picks the sort function and filters in place, stepping the index back after each removal;
	/// the override replaces either default.
	/// </summary>
	public void ProcessItems(List<BaseItem> items) {
		if (currentCategory == BaseItem.ItemCategory.NONE) {
			itemSortFunction = SortByName;
		} else {
			itemSortFunction = SortByCategoryName;
			for (int i = 0; i < items.Count; i++) {
				if (items[i].GetItemCategory() != currentCategory) {
					items.RemoveAt(i);
					i--;
				}
			}
		}
		if (sortCallbackOverride != null) {
			itemSortFunction = sortCallbackOverride;
		}
	}
	public Container GetContainer() {
		return _container;
	}
	public override bool HasItems() {
		return (_container != null);
	}
	public override string GetListName() {
		if (_container != null) {
			return _container.GetContainerName();
		}
		return base.GetListName();
	}
	// INVENTORY LIST
	public void SetContainer(Container container) {
		// Unhooks the previous container before hooking the new one, so only one container's
		// changes reach this list; null detaches and leaves no items.
		if (_container != null) {
			_container.onItemDirty -= OnItemDirty;
		}
		_container = container;
		if (_container != null) {
			_container.onItemDirty += OnItemDirty;
		}
		Refresh();
	}
	/// <summary>
	/// A row stays only while its item is in this container with a count above zero; a moved or
	/// emptied item loses its row. Hidden items and items outside the current category are ignored.
	/// </summary>
	public void OnItemDirty(BaseItem item) {
		if (item.hidden) {
			return;
		}
		if (currentCategory != BaseItem.ItemCategory.NONE && item.GetItemCategory() != currentCategory) {
			return;
		}
		BaseListItem<BaseItem> li = GetListItemForItem(item);
		if (item.GetContainer() == _container && item.GetCount() > 0) {
			if (li == null) {
				li = AddItem(item);
			}
			li.UpdateText();
		} else if (li != null) {
			RemoveItem(li);
		}
		ProcessItems(GetItems());
		ResortItems();
		RepositionItems();
	}
	/// <summary>
	/// Ties on category and name fall back to container order, giving a stable order for
	/// equal-named items.
	/// </summary>
	public int SortByCategoryName(BaseItem a, BaseItem b) {
		int categoryCompare = Globals.GetInstance().CompareItemCategories(a.GetItemCategory(), b.GetItemCategory());
		if (categoryCompare != 0) {
			return categoryCompare;
		}
		int nameCompare = a.GetItemName().CompareTo(b.GetItemName());
		if (nameCompare != 0) {
			return nameCompare;
		}
		if (_container != null) {
			return _container.GetIndexOf(a).CompareTo(_container.GetIndexOf(b));
		}
		return 0;
	}
	public int SortByIndex(BaseItem a, BaseItem b) {
		return a.GetContainer().GetIndexOf(a).CompareTo(b.GetContainer().GetIndexOf(b));
	}
	public int SortByName(BaseItem a, BaseItem b) {
		int nameCompare = a.GetItemName().CompareTo(b.GetItemName());
		if (nameCompare != 0) {
			return nameCompare;
		}
		if (_container != null) {
			return _container.GetIndexOf(a).CompareTo(_container.GetIndexOf(b));
		}
		return 0;
	}
	/// <summary>
	/// Scroll and selection are reset because the old selected index may not exist in the newly
	/// filtered list.
	/// </summary>
	public void SetItemCategory(BaseItem.ItemCategory category) {
		if (scrollView != null) {
			scrollView.normalizedPosition = Vector2.zero;
			scrollView.content.transform.localPosition = Vector3.zero;
		}
		_selectedItem = null;
		_selectedIndex = 0;
		currentCategory = category;
		Refresh();
	}
	public BaseItem.ItemCategory currentCategory = BaseItem.ItemCategory.NONE;
	public BaseList<BaseItem>.SortCallback sortCallbackOverride = null;
}

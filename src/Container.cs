/*
 * Holds a list of item instances for an owner. Pooled items merge into one stack per prefab, and a
 * slot limit can cap how many items fit. Changes are batched: add and remove calls mark items
 * dirty, record each moved item's source container and set a dirty flag. LateUpdate then fires the
 * per-item and move callbacks once the dungeon level has started, and raises inventoryChanged.
 * Contents are seeded from child items and InventoryInitializer components, can be cleared and
 * reseeded on a world-time cycle, and round-trip through InventorySaveData.
 */
using UnityEngine;
using System.Collections.Generic;
public class Container : MonoBehaviour {
	public string containerName;
	public BaseCharacter owner;
	public bool noAutoLoot = false;
	public bool autoLooted = false;
	public delegate void Callback();
	public Callback inventoryChanged;
	protected List<BaseItem> _items;
	public delegate void ItemCallback(BaseItem item);
	public delegate void ItemMoveCallback(BaseItem item, Container source, Container destination);
	public delegate void ContainerCallback(Container container);
	protected bool _initialized = false;
	protected bool _dirty = false;
	public bool refreshContents = false;
	public float refreshTime = 0.0f;
	/// <summary>
	/// 1 × 60 × 60 × 24 = 86400 world-time units between content refreshes when refreshContents is
	/// on.
	/// </summary>
	public float cycleLength = 1.0f * 60.0f * 60.0f * 24.0f;
	public bool loadedData = false;
	public bool ignoreStackCaps = true;
	/// <summary>
	/// Negative means no slot limit; CanAddItem and GetContainerName only apply it when it is zero
	/// or greater.
	/// </summary>
	public int slotLimit = -1;
	protected double _lastRefreshTime = 0.0f;
	/// <summary>
	/// Used as a set: MarkItemDirty only ever stores 1, and ProcessDirtyItems reads only the keys.
	/// </summary>
	protected Dictionary<BaseItem, int> _dirtyItems;
	/// <summary>
	/// Maps an added item to the container it came from (null when it had none), so
	/// ProcessDirtyItems can notify both ends of a move.
	/// </summary>
	protected Dictionary<BaseItem, Container> _movedItems;
	public ItemCallback onItemDirty;
	public ContainerCallback onLootingStarted;
	public ContainerCallback onLootingFinished;
	public ItemMoveCallback onItemMoved;
	public void Awake() {
		Initialize();
	}
	public void OnLootingStarted(Container container) {
		if (onLootingStarted != null) {
			onLootingStarted(container);
		}
	}
	public void OnLootingFinished(Container container) {
		if (onLootingFinished != null) {
			onLootingFinished(container);
		}
	}
	/// <summary>
	/// Each InventoryInitializer under this object, including inactive ones, applies its contents
	/// here; _dirty makes the next LateUpdate raise inventoryChanged.
	/// </summary>
	public void ResetContents() {
		foreach (var inventory in GetComponentsInChildren<InventoryInitializer>(true)) {
			inventory.Apply(this);
		}
		_dirty = true;
	}
	// this includes hidden (unlooted) items
	public int GetItemCount(BaseItem item) {
		// Pooled matches contribute their stack count: with ignoreStackCaps the first matching
		// stack's count is returned at once, otherwise stacks add up. Each unpooled instance
		// counts as 1, so three separate copies give 3.
		int count = 0;
		foreach (BaseItem i in _items) {
			if (item.GetPrefab() == i.GetPrefab()) {
				if (i.pooled) {
					if (ignoreStackCaps) {
						return i.GetCount();
					} else {
						count += i.GetCount();
					}
				} else {
					count++;
				}
			}
		}
		return count;
	}
	public int GetAdditionalStacks(BaseItem item_prefab) {
		if (owner != null) {
			return owner.GetAdditionalStacks(item_prefab);
		}
		return 0;
	}
	/// <summary>
	/// Runs once; later calls return at once. Each child BaseItem whose name resolves to a prefab
	/// through BaseItem.GetItem is linked to it and added. Unmatched children are detached,
	/// deactivated and destroyed, and defaults from ResetContents follow.
	/// </summary>
	public virtual void Initialize() {
		if (_initialized) {
			return;
		}
		_dirtyItems = new Dictionary<BaseItem, int>();
		_movedItems = new Dictionary<BaseItem, Container>();
		_items = new List<BaseItem>();
		_initialized = true;
		foreach (BaseItem item in GetComponentsInChildren<BaseItem>()) {
			BaseItem prefab = BaseItem.GetItem(item.name);
			if (prefab != null) {
				item.itemPrefab = prefab;
				AddItem(item);
			} else {
				item.transform.parent = null;
				item.gameObject.SetActive(false);
				GameObject.Destroy(item.gameObject);
			}
		}
		ResetContents();
	}
	/// <summary>
	/// An object without itemPrefab is treated as a prefab and swapped for this container's
	/// instance of it. A pooled stack loses one unit and stays listed while units remain, so a
	/// count of 3 becomes 2 and the call returns true. Only the last unit removes the instance and
	/// detaches it.
	/// </summary>
	public bool RemoveItem(BaseItem item, bool user_initiated = false) {
		if (item.itemPrefab == null) {
			item = GetItemByPrefab(item.GetPrefab());
			if (item == null) {
				return false;
			}
		}
		if (user_initiated) {
			item.OnMove();
		}
		if (item.pooled) {
			item.pooledCount--;
			if (item.pooledCount > 0) {
				MarkItemDirty(item);
				_dirty = true;
				return true;
			}
		}
		if (_items.Remove(item)) {
			item.SetContainer(null);
			_dirty = true;
			MarkItemDirty(item);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Repeated marks collapse into one key, so each item is reported once per ProcessDirtyItems
	/// pass.
	/// </summary>
	public void MarkItemDirty(BaseItem item) {
		_dirtyItems[item] = 1;
	}
	/// <summary>
	/// Detaches every item, empties the list and raises inventoryChanged immediately rather than
	/// waiting for LateUpdate.
	/// </summary>
	public void Clear() {
		foreach (BaseItem item in _items) {
			MarkItemDirty(item);
			DestroyItem(item);
		}
		_items.Clear();
		_Refresh();
	}
	public void DestroyItem(BaseItem item) {
		item.pooledCount = 0;
		item.SetContainer(null);
	}
	/// <summary>
	/// For each dirty item, the count change goes to Globals when the owner is the player, and
	/// onItemDirty is raised. If the item was recorded as moved, onItemMoved is raised on this
	/// container and on the source. While quitting, nothing is raised and both sets are kept.
	/// </summary>
	public void ProcessDirtyItems() {
		if (!Globals.isQuitting) {
			foreach (BaseItem item in _dirtyItems.Keys) {
				if (owner != null && owner == Globals.GetInstance().GetPlayer()) {
					Globals.GetInstance().OnItemCountChanged(item);
				}
				if (onItemDirty != null) {
					onItemDirty(item);
				}
				Container source;
				if (_movedItems.TryGetValue(item, out source)) {
					if (onItemMoved != null) {
						onItemMoved(item, source, this);
					}
					if (source != null) {
						if (source.onItemMoved != null) {
							source.onItemMoved(item, source, this);
						}
					}
				}
			}
			_movedItems.Clear();
			_dirtyItems.Clear();
		}
	}
	public void LateUpdate() {
		if (_initialized && refreshContents && !Globals.GetInstance().GetLogicPaused(false, false)) {
			double t = Globals.GetInstance().GetWorldTime();
			// Worked case: refreshTime 0, cycleLength 86400, last refresh 0 and t 90000 give 90000
			// / 86400 ≈ 1.04, so contents refresh. The next line snaps the last refresh to 86400,
			// so the following refresh comes at t 172800 rather than 176400.
			if ((t - _lastRefreshTime - refreshTime) / cycleLength >= 1.0f) {
				// Snapping to the cycle boundary keeps refreshes on a fixed schedule offset by
				// refreshTime, even after long gaps.
				_lastRefreshTime = System.Math.Floor((t - refreshTime) / cycleLength) * cycleLength + refreshTime;
				Clear();
				ResetContents();
			}
		}
		// Dirty items wait here until a dungeon exists and its level has started, so callbacks are
		// not raised before then.
		if (_dirtyItems.Count > 0 && Globals.GetInstance().GetDungeon() != null && 
			Globals.GetInstance().GetDungeon().IsLevelStarted()) {
			ProcessDirtyItems();
		}
		if (_dirty) {
			_dirty = false;
			_Refresh();
		}
	}
	/// <summary>
	/// True means a single add fits. Null items, hidden items, containers without a slot limit and
	/// calls during deserialization always pass. A pooled item needs no slot when its prefab's
	/// stack has space, fails when that stack is full, and takes one slot when no stack exists,
	/// whatever amount is. Hidden items are not counted as used, so slotLimit 10 with 9 visible
	/// items admits one more.
	/// </summary>
	public bool CanAddItem(BaseItem item, int amount = 1) {
		if (item == null) {
			return true;
		}
		if (slotLimit < 0) {
			return true;
		}
		if (item.hidden == true) {
			return true;
		}
		BaseItem item_prefab = item.itemPrefab;
		if (Globals.GetInstance().isDeserializing) {
			return true;
		}
		if (item_prefab == null) {
			item_prefab = item;
		}
		int num_slots = amount;
		if (item_prefab.pooled) {
			BaseItem o = GetItemByPrefab(item_prefab);
			if (o != null) {
				if (o.HasStackSpace(this) == true) {
					num_slots = 0;
				} else {
					return false;
				}
			} else {
				num_slots = 1;
			}
		}
		if (GetItems().Count + num_slots <= slotLimit) {
			return true;
		} else {
			return false;
		}
	}
	// ADDS THE GAME OBJECT!
	public BaseItem AddItem(BaseItem item, bool user_initiated = false) {
		if (item == null) {
			return null;
		}
		if (!CanAddItem(item)) {
			return null;
		}
		// An item without itemPrefab is a prefab, so a copy is instantiated and linked to it. An
		// item held elsewhere is first removed from its old container. If that left a pooled stack
		// behind (its container is still set), a fresh instance from the prefab carries the moved
		// unit instead.
		BaseItem item_prefab = item.itemPrefab;
		Container old_container = null;
		if ( item_prefab == null ) {
			item_prefab = item;
			GameObject go = GameObject.Instantiate(item.gameObject) as GameObject;
			item = go.GetComponent<BaseItem>();
			item.itemPrefab = item_prefab;
		} else if ( item.GetContainer() != null ) {
			old_container = item.GetContainer();
			item.GetContainer().RemoveItem(item);
			if (item.pooled && item.GetContainer() != null) {
				GameObject go = GameObject.Instantiate(item_prefab.gameObject) as GameObject;
				item = go.GetComponent<BaseItem>();
				item.itemPrefab = item_prefab;			
			}
		}
		// Not the ideal place to do this, but 'user_initiated' is very helpful :(
		if (user_initiated && !_movedItems.ContainsKey(item)) {
			item.OnMove();
		}
		item.SetContainer(this);
		if (item.pooledCount == 0) {
			item.pooledCount = 1;
		}
		// A pooled item merges into an existing stack of the same prefab: the counts add, the
		// incoming instance is emptied and detached, and the existing stack is returned and
		// recorded as moved.
		if (item_prefab.pooled) {
			BaseItem o = GetItemByPrefab(item_prefab);
			if (o != null) {
				o.pooledCount += item.pooledCount;
				DestroyItem(item);
				MarkItemDirty(o);
				_dirty = true;
				_movedItems[o] = old_container;
				return o;				
			}
		}
			_items.Add(item);
			MarkItemDirty(item);
			_dirty = true;
			_movedItems[item] = old_container;
			return item;
	}
	/// <summary>
	/// Negative capacity means unlimited. Otherwise the result is capacity minus the current stack,
	/// e.g. capacity 20 with a stack of 15 leaves 5; with no pooled stack the full capacity is
	/// free.
	/// </summary>
	public int GetFreeStackCount(BaseItem item_prefab) {
		if (item_prefab.GetStackCapacity(this) < 0) {
			return int.MaxValue;
		}
		BaseItem container_item = GetItemByPrefab(item_prefab);
		if (container_item == null || !container_item.pooled) {
			return item_prefab.GetStackCapacity(this);
		} else {
			return item_prefab.GetStackCapacity(this) - container_item.GetCount();
		}
	}
	/// <summary>
	/// Linear scan returning the first instance whose prefab matches; AddItem's merge keeps one
	/// pooled instance per prefab.
	/// </summary>
	public BaseItem GetItemByPrefab(BaseItem item_prefab) {
		foreach (BaseItem i in _items) {
			if (i.GetPrefab() == item_prefab) {
				return i;
			}
		}
		return null;
	}
	/// <summary>
	/// Returns the live list, not a copy, so changes made by callers alter the contents without
	/// marking anything dirty.
	/// </summary>
	public List<BaseItem> GetActualItemsList() {
		return _items;
	}
	public bool HasSpecialItems() {
		var temp = new List<BaseItem>(_items);
		for (int i = 0; i < temp.Count; i++) {
			BaseItem item = temp[i];
			if (item.GetPrefab() == Globals.GetInstance().lockpickItem || 
				item.GetPrefab() == Globals.GetInstance().currency) {
                return true;
            }
		}
		return false;
	}
	/// <summary>
	/// Works on a copy. When a hidden item is dropped the index steps back, so the element shifted
	/// into its place is checked too.
	/// </summary>
	public List<BaseItem> GetItems(bool include_hidden = false) {
		var temp = new List<BaseItem>(_items);
		if (include_hidden) {
			return temp;
		}
		for (int i = 0; i < temp.Count; i++) {
			if (temp[i].hidden) {
				temp.RemoveAt(i);
				i--;
			}
		}
		return temp;
	}
	public class InventoryModification {
		public InventoryModification() {
		}
		public BaseItem item;
		public int amount = 1;
	}
	public class InventorySaveData {
		public InventorySaveData() {
			items = new List<BaseItem.ItemSaveData>();
		}
		public InventorySaveData(Container container) {
			items = new List<BaseItem.ItemSaveData>();
			foreach (BaseItem item in container._items) {
				items.Add(item.SerializeData());
			}
			lastRefreshTime = container._lastRefreshTime;
		}
		public List<BaseItem.ItemSaveData> items;
		public double lastRefreshTime;
		/// <summary>
		/// _initialized is set first so a later Initialize cannot add child items and defaults over
		/// the loaded ones. index counts every saved entry, including ones that fail to
		/// deserialize, so serializedIndex matches the saved position that
		/// GetItemWithSerializedIndex looks up.
		/// </summary>
		public void DeserializeData(Container container) {
			container.loadedData = true;
			container._initialized = true;
			container.Clear();
			int index = 0;
			foreach (BaseItem.ItemSaveData item in items) {
				BaseItem i = BaseItem.DeserializeToInstance(item);
				if (i != null) {
					i.serializedIndex = index;
					container.AddItem(i, false);
				}
				index++;
			}
			container._lastRefreshTime = lastRefreshTime;
			container._dirty = true;
		}
	}
	public Container.InventorySaveData SerializeData() {
		InventorySaveData data = new InventorySaveData(this);
		return data;
	}
	protected void _Refresh() {
		if (inventoryChanged != null) {
			inventoryChanged();
		}
	}
	public bool Contains(BaseItem item) {
		return _items.Contains(item);
	}
	public void MarkAsDirty() {
		_dirty = true;
	}
	public int GetIndexOf(BaseItem item) {
		return _items.IndexOf(item);
	}
	public BaseItem GetItemWithSerializedIndex(int index) {
		foreach (BaseItem item in _items) {
			if (item.serializedIndex == index) {
				return item;
			}
		}
		return null;
	}
	public BaseItem GetItemAt(int index) {
		if (index < 0 || index >= _items.Count) {
			Debug.LogError(index + " is out of bounds");
			return null;
		}
		return _items[index];
	}
	/// <summary>
	/// Pooled items drop by count in one step, and the stack is removed once it reaches zero or
	/// below. Unpooled items are removed one instance at a time, up to count, stopping early when
	/// none are left.
	/// </summary>
	public void RemoveItemsByPrefab(BaseItem item_prefab, int count) {
		item_prefab = item_prefab.GetPrefab();
		if (item_prefab.pooled) {
			BaseItem o = GetItemByPrefab(item_prefab);
			if (o == null) {
				Debug.Log("No instance found: " + GetContainerName() + " " + item_prefab.GetItemName());
				return;
			}
			o.pooledCount -= count;
			if (o.pooledCount <= 0) {
				RemoveItem(o);
			}
			MarkItemDirty(o);
			_dirty = true;
		} else {
			for (int i = 0; i < count; i++) {
				BaseItem o = GetItemByPrefab(item_prefab);
				if (o == null) {
					return;
				}
				RemoveItem(o);
			}
		}
	}
	/// <summary>
	/// With a slot limit, the visible count and the limit are appended, e.g. " (3/10)".
	/// </summary>
	public string GetContainerName() {
		string cname = containerName;
		if (slotLimit >= 0) {
			cname += " (" + GetItems().Count + "/" + slotLimit + ")";
		}
		return cname;
	}
	/// <summary>
	/// Runs at most once per source container, through autoLooted, and skips sources marked
	/// noAutoLoot. Only pooled or alwaysAutoLoot items are taken, and pooled ones only when this
	/// container already holds that prefab, unless alwaysAutoLoot is set.
	/// </summary>
	public void AutoLoot(Container other) {
		if (!other.noAutoLoot && !other.autoLooted) {
			foreach (BaseItem i in other.GetItems(true)) {
				if (!i.pooled && !i.alwaysAutoLoot) {
					continue;
				}
				BaseItem i2 = GetItemByPrefab(i.itemPrefab);
				if (i2 == null && !i.alwaysAutoLoot) {
					continue;
				}
				// count is read before the loop because each AddItem of an item held by another
				// container removes a unit from its stack. The loop stops at the first refused
				// add, such as a full slot limit, and total feeds the HUD message.
				int count = i.pooledCount;
				int total = 0;
				for (int j = 0; j < count; j++) {
					if (AddItem(i, true)) {
						total++;
					} else {
						break;
					}
				}
				if (total > 0) {
					Globals.GetInstance().GetDungeon().hud.AddCombatMessage("Got " + total + " " + i.GetItemName() + "!");
				}
			}
			other.autoLooted = true;
		}
	}
}

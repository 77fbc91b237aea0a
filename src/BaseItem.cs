/*
 * Defines the base inventory item. It holds the item's data for names, price, stacking, drop
 * weights, sounds and model. It also derives a category, builds description text, computes a spawn
 * weight for the current dungeon, and saves or restores an item through ItemSaveData. Each
 * instance points through itemPrefab at the prefab it was cloned from, and prefab lookup searches
 * Globals.items first and then Resources. Ownership drives lifetime: SetContainer and the
 * dependency counter cancel or schedule an end-of-frame cleanup, which either hands an unowned
 * item to Globals.lostItems or destroys it. Sounds given by path load on first request and are
 * reused after that.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MoonSharp.Interpreter;
using System;

/// <summary>
/// MoonSharpUserData lets MoonSharp Lua scripts use this type; members marked MoonSharpHidden are
/// kept out of that, so the public fields and the unmarked CanUse and Register stay visible to
/// scripts.
/// </summary>
[MoonSharpUserData()]
public class BaseItem : MonoBehaviour, IWeightedItem, ITaggable {
  [Header("Item Data")]
    public string itemName;
    [TextArea(5, 10)]
    public string itemFlavorText;
    [TextArea(5, 10)]
    public string itemDescription;
    /// <summary>
    /// Free-form tag text; HasItemTag searches for substrings in this one string and does not split
    /// it into separate tags.
    /// </summary>
    public string itemTags = string.Empty;
    /// <summary>
    /// Auto means GetItemCategory infers the category from the item's type, armor slot and tags.
    /// </summary>
    public ItemCategory category = ItemCategory.Auto;

    public int price = 0;
    public bool isUnique = false;
    /// <summary>
    /// When pooled, one instance stands for a stack of pooledCount identical items; the count is
    /// saved and restored through ItemSaveData and shown by GetFormattedName.
    /// </summary>
    public bool pooled = false;
    [HideInInspector]
    public int pooledCount = 1;
    public bool hidden = false;
    public bool alwaysAutoLoot = false;
    public List<ItemUseRestriction> usageRestrictions;
    public bool dontScaleWeightWithRoomDifficulty = false;

    /// <summary>
    /// The defaults below are used by GetWeight when no dungeonSpawnWeights entry matches;
    /// FormerlySerializedAs keeps values stored under the older field names.
    /// </summary>
    [Header("Drop Rates")]
    [FormerlySerializedAs("itemWeight")]
    public float defaultItemWeight = 1.0f;
    [FormerlySerializedAs("itemLevel")]
    public float defaultItemLevel = 0;
    /// <summary>
    /// Checked in list order; the first entry whose tags all match the current dungeon replaces
    /// both defaults.
    /// </summary>
    public List<DungeonSpawnWeight> dungeonSpawnWeights = new List<DungeonSpawnWeight>();

    public int minLootAmount = 1;
    public int maxLootAmount = 1;
    /// <summary>
    /// GetWeight returns 0 unless the game has every key listed here.
    /// </summary>
    public List<string> requiredKeys = new List<string>();
    /// <summary>
    /// Read only for pooled items; a negative value means HasStackSpace sees no limit, and
    /// containers may add extra stacks on top of it.
    /// </summary>
    public int stackCapacity = -1;

    [NonSerialized]
    protected int _dependencyCount = 0;
    /// <summary>
    /// Set only through SetContainer; null means the item is loose and a cleanup has been
    /// scheduled.
    /// </summary>
    protected Container _container = null;

    /// <summary>
    /// Null on a prefab itself; on an instance it is the prefab the item was cloned from, which
    /// GetPrefab, IsPrefab, GetCount and saving rely on.
    /// </summary>
    [HideInInspector]
    public BaseItem itemPrefab = null;

    [Header("Sounds")]
    public AudioClip useSound;
    public AudioClip moveSound;
    /// <summary>
    /// A path set here is loaded by GetMoveSound or GetUseSound on first request and then cleared.
    /// </summary>
    [HideInInspector]
    public string moveSoundPath = string.Empty;
    [HideInInspector]
    public string useSoundPath = string.Empty;

    [HideInInspector]
    public int serializedIndex = -1;

    [Header("Item Appearance")]
    public GameObject itemModel;
    public List<Material> modelTextureOverrides;

    /// <summary>
    /// Stamped from Globals.itemLossIdentifier each time a non-prefab item is serialized.
    /// </summary>
    [HideInInspector]
    public int itemLossIdentifier = -1;

    /// <summary>
    /// Handle of the pending _Cleanup run; null when none is scheduled, which stops MarkForCleanup
    /// from starting a second one.
    /// </summary>
    protected UnityEngine.Coroutine _cleanupCoroutine = null;

    public BaseItem() {
    }

    [MoonSharpHidden]
    public virtual void Precache() {
      GetUseSound();
    }

    [MoonSharpHidden]
    public int GetPrice() {
        return price;
    }

    [MoonSharpHidden]
    public ItemCategory GetItemCategory() {
        if (category != ItemCategory.Auto) {
            return category;
        }

        if (this is Weapon) {
            return ItemCategory.Weapon;
        }

        if (this is BaseArmor) {
            EquipSlot slot = (this as BaseArmor).equipSlot;
            if (slot == EquipSlot.Body) {
                return ItemCategory.Outfit;
            }
            if (slot == EquipSlot.Head) {
                return ItemCategory.HeadArmor;
            }
            if (slot == EquipSlot.Torso) {
                return ItemCategory.TorsoArmor;
            }
            if (slot == EquipSlot.Legs) {
                return ItemCategory.LegArmor;
            }
            if (slot == EquipSlot.Misc
                || slot == EquipSlot.BackPouch
                || slot == EquipSlot.FrontPouch
                || slot == EquipSlot.SidePouch) {
                return ItemCategory.Accessory;
            }
            return ItemCategory.Outfit;
        }

        if (this is ModItem) {
            return ItemCategory.Mod;
        }

        if (this is Consumable) {
          return ItemCategory.Consumable;
        }

        // Reached only by items that are not weapons, armor, mods or consumables.
        if (HasItemTag("ammo")) {
          return ItemCategory.Ammo;
        }

        return ItemCategory.Misc;
    }

    [MoonSharpHidden]
    public bool HasStackSpace(Container container) {
        if (!pooled) {
            return false;
        }
        if (GetStackCapacity(container) < 0) {
            return true;
        }
        if (pooledCount >= GetStackCapacity(container)) {
            return false;
        }
        return true;
    }

    [MoonSharpHidden]
    public int GetStackCapacity(Container container = null) {
      if (!pooled) {
        return 1;
      }

      int additional_stacks = 0;
      if (container != null) {
        additional_stacks = container.GetAdditionalStacks(GetPrefab());
      }
      return stackCapacity + additional_stacks;
    }

    [MoonSharpHidden]
    public bool HasItemTag(string[] tags) {
        foreach (string tag in tags) {
            if (!HasItemTag(tag)) {
                return false;
            }
        }
        return true;
    }

    [MoonSharpHidden]
    public bool HasItemTag(string item_tag) {
        item_tag = item_tag.Trim();
        bool positive = true;
        if (item_tag.Length > 0 && item_tag[0] == '!') {
            positive = false;
            item_tag = item_tag.Remove(0, 1);
        }
        return (itemTags.Contains(item_tag) == positive);
    }

    [MoonSharpHidden]
    public virtual ItemType GetItemType() {
        return ItemType.None;
    }

    [MoonSharpHidden]
    public virtual void OnMove() {
        Globals.GetInstance().PlayGlobalSound(GetMoveSound(), "item");
    }

    // Do lazy load so that we can load this outside of
    // the application's main thread.
    [MoonSharpHidden]
    public virtual AudioClip GetMoveSound() {
        if (moveSoundPath != string.Empty) {
            
            WWW www = new WWW("file://" + moveSoundPath);
            if (string.IsNullOrEmpty(www.error)) {
                moveSound = www.GetAudioClip(true);
            } else {
                Debug.Log("Error loading sound at: " + moveSoundPath);
            }
            // Cleared even when loading fails, so a path is tried only once and later calls return
            // the clip already assigned, which may be null.
            moveSoundPath = string.Empty;
        }
        return moveSound;
    }

    [MoonSharpHidden]
    public virtual AudioClip GetUseSound() {
        if (useSoundPath != string.Empty) {
            WWW www = new WWW("file://" + useSoundPath);
            if (string.IsNullOrEmpty(www.error)) {
                useSound = www.GetAudioClip(true);
            } else {
                Debug.Log("Error loading sound at: " + useSoundPath);
            }
            useSoundPath = string.Empty;
        }
        return useSound;
    }

    [MoonSharpHidden]
    public virtual void OnUse(BaseCharacter user) {
        user.OnItemUsed(this);

        if (GetContainer() != null) {
            GetContainer().MarkItemDirty(this);
        }
    }

    [MoonSharpHidden]
    public void PlayUseSound(BaseCharacter user) {
        // While audio is paused and the user is the player, the sound goes through the global
        // sound player; otherwise it plays once on the character's weapon audio source, replacing
        // that source's clip.
        if (AudioListener.pause && user == Globals.GetInstance().GetPlayer()) {
            Globals.GetInstance().PlayGlobalSound(GetUseSound(), "item");
        } else {
            user.weaponAudioSource.loop = false;
            user.weaponAudioSource.clip = GetUseSound();
            user.weaponAudioSource.Play();
        }
    }

    [MoonSharpHidden]
    public virtual string GetFormattedName() {
        // Example: a pooled stack of 3 named Shells shows as 'Shells (3)'; a single or unpooled
        // item shows only its name.
        if (pooled && pooledCount > 1) {
            return GetItemName() + " (" + pooledCount + ")";
        }
        return GetItemName();
    }

    [MoonSharpHidden]
    public virtual string GetItemName() {
        return itemName;
    }

    [MoonSharpHidden]
    public static string GetTextForItemCategory(ItemCategory category, bool plural = true) {
        switch (category) {
            case ItemCategory.Auto:
              return plural ? "All Items" : "Item";
            case ItemCategory.Ammo:
                return plural ? "Ammo" : "Ammo";
            case ItemCategory.Accessory:
                return plural ? "Accessories" : "Accessory";
            case ItemCategory.Consumable:
                return plural ? "Consumables" : "Consumable";
            case ItemCategory.HeadArmor:
                return plural ? "Head Armor" : "Head Armor";
            case ItemCategory.LegArmor:
                return plural ? "Leg Armor" : "Leg Armor";
            case ItemCategory.Misc:
                return plural ? "Misc." : "Misc.";
            case ItemCategory.Mod:
                return plural ? "Mods" : "Mod";
            case ItemCategory.Outfit:
                return plural ? "Outfits" : "Outfit";
            case ItemCategory.TorsoArmor:
                return plural ? "Torso Armor" : "Torso Armor";
            case ItemCategory.Weapon:
                return plural ? "Weapons" : "Weapon";
        }
        return string.Empty;
    }

    [MoonSharpHidden]
    public virtual string GetDescription() {
        string desc = string.Empty;
        desc += "Type: " + GetTextForItemCategory(GetItemCategory(), false) + "\n";
        desc += "Value: " + GetPrice() + " TP\n\n";
        if (itemFlavorText.Trim().Length > 0) {
            desc += "<i>" + itemFlavorText.Trim() + "</i>\n\n";
        }

        desc += itemDescription.Trim();
        return desc.Trim();
    }

    [MoonSharpHidden]
    public virtual ItemSaveData SerializeData() {
        ItemSaveData data = new ItemSaveData(this);
        return data;
    }

    [MoonSharpHidden]
    public static BaseItem GetItem(string item_name) {
      if (string.IsNullOrEmpty(item_name)) {
        return null;
      }

      // We need to iterate through all the frame to find our item since we can't
      // guarantee all the items will be loaded yet. The game initializes all items
      // on level start.
      for (int i = 0; i < Globals.GetInstance().items.Count; i++) {
        if (Globals.GetInstance().items[i].name == item_name) {
          return Globals.GetInstance().items[i];
        }
      }
      GameObject prefab = Resources.Load("Items/" + item_name) as GameObject;
      if (prefab == null) {
        return null;
      } else {
        return prefab.GetComponent<BaseItem>();
      }
    }

    [MoonSharpHidden]
    public static BaseItem DeserializeToInstance(ItemSaveData item_data) {
        BaseItem data = GetItem(item_data.itemPrefab);
        if (data == null) {
            Debug.LogWarning("ERROR: Couldn't create item: " + item_data.itemPrefab);
            return null;
        }

        // We appear to have the correct type, instantiate it!
        GameObject go = Instantiate(data.gameObject) as GameObject;
        BaseItem item = go.GetComponent<BaseItem>();

        if (item == null) {
            Debug.LogWarning("ERROR: Couldn't create item: " + item_data.itemPrefab);
            return null;
        }
        // Links the clone to its prefab, so GetPrefab resolves to that prefab and IsPrefab is
        // false for the clone.
        item.itemPrefab = data.GetComponent<BaseItem>();
        item_data.DeserializeData(item);
        return item;
    }

    [MoonSharpHidden]
    public int GetCount() {
      if (itemPrefab.pooled) {
        return pooledCount;
      }
      return 1;
    }

    [MoonSharpHidden]
    public void MarkForCleanup() {
        if (_cleanupCoroutine == null) {
            _cleanupCoroutine = StartCoroutine(_Cleanup());
        }
    }

    [MoonSharpHidden]
    public bool ShouldTrackIfLost() {
        if (hidden) {
          return false;
        }
        if (!isUnique) {
            if (!(this is BaseEquipment)
                || !(this as BaseEquipment).HasMod(Globals.GetInstance().importantMod)) {
                return false;
            }
        }
        if (IsPrefab()) {
            return false;
        }
        if (transform.root == Globals.GetInstance().transform) {
            // We don't track items that were added to the global storage
            return false;
        }
        if (Globals.GetInstance().GetDungeon() == null) {
            // We don't track item losses outside of the main dungeon
            return false;
        }
        if (GetContainer() != null
            && GetContainer().owner != null
            && GetContainer().owner.IsAlive()
            && GetContainer().refreshTime == 0) {
            // Don't care if you are looting an enemy.
            return false;
        }
        return true;
    }

    [MoonSharpHidden]
    public void CancelCleanup() {
        // Does nothing when no cleanup is pending.
        if (_cleanupCoroutine != null) {
            StopCoroutine(_cleanupCoroutine);
            _cleanupCoroutine = null;
        }
    }

    protected IEnumerator _Cleanup() {
        // Read before the yield, so an item dropped while a save is loading is destroyed and not
        // tracked, even if loading ends during this frame.
        bool is_loading = Globals.globalsInitialized && Globals.GetInstance().isDeserializing;
        // Waiting until the end of the frame lets code that takes the item out and puts it
        // elsewhere in the same frame cancel this run through SetContainer or RegisterDependency.
        yield return new WaitForEndOfFrame();
        // Cleared first so that MarkForCleanup can schedule a new run later.
        _cleanupCoroutine = null;
        // Items with no itemPrefab link are never removed here.
        if (_container == null && _dependencyCount == 0 && itemPrefab != null) {
            if (!is_loading && ShouldTrackIfLost()) {
                // If we are tracking this as a lost item, don't track the 'important' items.
                if (this is BaseEquipment && (this as BaseEquipment).HasMod(Globals.GetInstance().importantMod)) {
                    (this as BaseEquipment).RemoveMod(Globals.GetInstance().importantMod);
                }
                // Tracked items go to lostItems instead of being destroyed.
                Globals.GetInstance().lostItems.AddItem(this);
            } else {
                Destroy(this.gameObject);
            }
        }
    }

    [MoonSharpHidden]
    public void SetContainer(Container container) {
        _container = container;
        if (_container == null) {
            transform.parent = null;
            // Set a timer that cleans us up if we don't get added to another inventory.
            MarkForCleanup();
        } else {
            transform.parent = _container.transform;
            CancelCleanup();
        }
    }

    [MoonSharpHidden]
    public Container GetContainer() {
        return _container;
    }

    // If True, this object represents the prefab for this instantiated item
    [MoonSharpHidden]
    public bool IsPrefab() {
        if (GetPrefab() == this) {
            return true;
        }
        return false;
    }

    [MoonSharpHidden]
    public void RegisterDependency() {
      if (IsPrefab()) {
        return;
      }
      _dependencyCount++;
      this.CancelCleanup();
    }

    [MoonSharpHidden]
    public void UnregisterDependency() {
      if (IsPrefab()) {
        return;
      }
      // Every unregister schedules cleanup; _Cleanup itself checks whether the count has reached
      // zero.
      _dependencyCount--;
      this.MarkForCleanup();
    }

    [MoonSharpHidden]
    public float GetWeight(bool apply_modifiers=true) {
      float item_level = defaultItemLevel;
      float item_weight = defaultItemWeight;

      // First, does this item even have the key required to spawn?
      if (requiredKeys.Count > 0) {
        for (int i = 0; i < requiredKeys.Count; i++) {
          if (!Globals.GetInstance().HasKey(requiredKeys[i])) {
            return 0;
          }
        }
      }

      // See if we can find a weight specific for the current dungeon
      foreach (DungeonSpawnWeight spawn_weight in dungeonSpawnWeights) {
        bool mismatch = false;
        // Each comma-separated tag is lowercased but not trimmed, and all of them must be in the
        // dungeon's tags, so 'swamp,night' only matches a dungeon that has both.
        foreach (string tag in spawn_weight.requiredDungeonTagSets.Split(',')) {
          if (!Globals.GetInstance().GetDungeon().GetLevelType().GetDungeonTags().Contains(tag.ToLower())) {
            mismatch = true;
            break;
          }
        }
        if (!mismatch) {
          item_level = spawn_weight.itemLevel;
          item_weight = spawn_weight.itemWeight;
          break;
        }
      }

      if (!apply_modifiers) {
        // If requested, give unadjusted weight.
        return item_weight;
      }

      // Items with ridiculous spawn weights (like health kits) occasionally
      // spawn in rooms where they would otherwise cause trouble. Apply
      // an additional weight to loot spawned in later rooms to work around
      // that issue.
      float default_weight = Mathf.Pow(0.0001f, item_weight) * (Globals.GetInstance().GetDungeon().GetCurrentRoomDifficulty() * 0.005f);
      if (dontScaleWeightWithRoomDifficulty) {
        default_weight = 0;
      }

      // An item level of 0 or below turns level scaling off.
      if (item_level <= 0) {
        return item_weight + default_weight;
      }

      // Compared against the dungeon's difficulty level including the global loot difficulty
      // bonus.
      float level_diff = item_level - Globals.GetInstance().GetDungeon().GetCurrentDifficultyLevel(false, Globals.GetInstance().lootDifficultyBonus);

      // If we are positive, weight scales downward less aggressively vs.
      // if we are negating.
      if (item_weight > 0) {
        // Example: item level 3 against level 1 is a difference of 2, so weight 1 becomes 1 ×
        // 0.33² ≈ 0.109, and weight -1 becomes -1 × 0.66² ≈ -0.436; being above or below the level
        // is penalised alike.
        item_weight *= Mathf.Pow(0.33f, Mathf.Abs(level_diff));
      } else {
        item_weight *= Mathf.Pow(0.66f, Mathf.Abs(level_diff));
      }
      return item_weight + default_weight;
    }

    // Returns a reference to the item that this item was instantiation from,
    // or this (if this is itself the prefab).
    [MoonSharpHidden]
    public BaseItem GetPrefab() {
      if (itemPrefab == null) {
        return this;
      } else {
        return itemPrefab;
      }
    }

    [MoonSharpHidden]
    public virtual GameObject SpawnItemModel() {
        if (itemModel == null) {
            // We don't have a model made for this item.
            return null;
        }

        GameObject model = Instantiate(itemModel);
        int tex_index = 0;
        foreach (Renderer child_renderer in model.GetComponentsInChildren<MeshRenderer>(true)) {
            if (modelTextureOverrides.Count == 0) {
                break;
            }
            if (modelTextureOverrides.Count == 1) {
              child_renderer.material = modelTextureOverrides[0];
            } else if (tex_index < modelTextureOverrides.Count) {
                child_renderer.material = modelTextureOverrides[tex_index];
                tex_index++;
            }
        }
        return model;
    }

    [MoonSharpHidden]
    public virtual ItemUseRestriction CheckRestriction(BaseCharacter user) {
        foreach (ItemUseRestriction restriction in usageRestrictions) {
            if (!restriction.CanUse(user)) {
                return restriction;
            }
        }
        return null;
    }

    public virtual bool CanUse(BaseCharacter user) {
        ItemUseRestriction restriction = CheckRestriction(user);
        return restriction == null;
    }

    /// <summary>
    /// Adds this item once to Globals.items, the list that GetItem searches before Resources.
    /// </summary>
    public void Register() {
        if (!Globals.GetInstance().items.Contains(this)) {
            Globals.GetInstance().items.Add(this);
        }
    }

    /// <summary>
    /// Base save record holding the prefab name and stack count; BaseItemJsonConverter picks a
    /// subclass from itemType or from the fields present.
    /// </summary>
    public class ItemSaveData {
        public string itemPrefab = string.Empty;
        public int count = 0;

        public ItemSaveData() {
        }

        public ItemSaveData(BaseItem item) {
          // Stores the prefab's name so that DeserializeToInstance can find it again through
          // GetItem.
          itemPrefab = item.itemPrefab.name;
          count = item.pooledCount;

          if (!item.IsPrefab()) {
            item.itemLossIdentifier = Globals.GetInstance().itemLossIdentifier;
          }
        }

        /// <summary>
        /// Written to JSON as the type marker BaseItemJsonConverter reads; the base value 'Item'
        /// matches none of its cases, so it becomes this base record.
        /// </summary>
        public virtual string itemType {
            get {
                return "Item";
            }
        }

        public virtual void DeserializeData(BaseItem item) {
            item.pooledCount = count;
        }
    }

    /// <summary>
    /// NONE has the same value as Auto, so the two compare equal.
    /// </summary>
    public enum ItemCategory {
        Auto,
        Weapon,
        HeadArmor,
        TorsoArmor,
        LegArmor,
        Outfit,
        Accessory,
        Ammo,
        Consumable,
        Mod,
        Misc,
        NONE = Auto
    }
}

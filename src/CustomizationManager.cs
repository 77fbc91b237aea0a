/*
 * A persistent singleton holding every character customization and the set the player has
 * unlocked. GetInstance finds a manager in the scene or instantiates the Customization Manager
 * resource. It then initializes it so it survives scene loads with an empty unlock table. The
 * query methods filter the list by the ignored flag, lock state and unlock table.
 * GetValidCustomizations also filters by slot and by comma-separated required tags.
 */
using System.Collections.Generic;

using UnityEngine;

public class CustomizationManager : MonoBehaviour {
	protected static CustomizationManager _instance;
	
	public List<CharacterCustomization> customizations;

	/// <summary>
	/// Used as a set: only the keys are read, and every stored value is true.
	/// </summary>
	public Dictionary<CharacterCustomization,bool> unlockedCustomizations;

	public static CustomizationManager GetInstance() {
		// Initialize runs only when _instance is first filled; later calls return the cached
		// manager untouched.
		if (_instance == null) {
			_instance = GameObject.FindObjectOfType<CustomizationManager>();

			if (_instance == null) {
				GameObject obj = (GameObject) GameObject.Instantiate(Resources.Load("Customization Manager"));
				
				_instance = obj.GetComponent<CustomizationManager>();
			}

			if (_instance != null) {
				_instance.Initialize();
			}
		}
		
		return _instance;
	}

	/// <summary>
	/// Linear search by serialized name that returns the first match, or null.
	/// </summary>
	public CharacterCustomization GetCustomizationByName(string customization_name) {
		foreach (CharacterCustomization customization in this.customizations) {
			if (customization.GetSerializedName() == customization_name) {
				return customization;
			}
		}

		return null;
	}

	public void Initialize() {
		GameObject.DontDestroyOnLoad(this.gameObject);
		
		// Builds a fresh table, so calling Initialize again drops all unlocks.
		this.unlockedCustomizations = new Dictionary<CharacterCustomization,bool>();
	}

	public List<CharacterCustomization> GetUnlockedCustomizations() {
		List<CharacterCustomization> unlocked = new List<CharacterCustomization>(this.unlockedCustomizations.Keys);

		return unlocked;
	}

	public void Unlock(CharacterCustomization customization) {
		 // Customizations already unlocked by default are not recorded in the table.
		 if (customization.locked != CharacterCustomization.UnlockType.Unlocked) {
			this.unlockedCustomizations[customization] = true;
		 }
	}

	public List<CharacterCustomization> GetUnlockableCustomizations() {
		List<CharacterCustomization> unlockable = new List<CharacterCustomization>();

		foreach (CharacterCustomization customization in this.customizations) {
			if (customization.ignored) {
				continue;
			}

			// Only Unlockable entries not yet in the table qualify; an empty result means nothing
			// is left to unlock.
			if (customization.locked == CharacterCustomization.UnlockType.Unlockable && !this.unlockedCustomizations.ContainsKey(customization)) {
				unlockable.Add(customization);
				continue;
			}
		}

		return unlockable;
	}

	public List<CharacterCustomization> GetValidCustomizations(CharacterCustomization.CustomizationSlot slot, ContextTagQuery tags = null, List<CharacterCustomization> customization_pool = null, bool ignore_locked = false) {
		List<CharacterCustomization> valid = new List<CharacterCustomization>();

		if (customization_pool == null) {
			customization_pool = this.customizations;
		}

		foreach (CharacterCustomization customization in customization_pool) {
			if (customization.ignored) {
				continue;
			}

			// Anything not unlocked by default needs an entry in the unlock table, unless
			// ignore_locked is set.
			if (!ignore_locked && customization.locked != CharacterCustomization.UnlockType.Unlocked && !this.unlockedCustomizations.ContainsKey(customization)) {
				continue;
			}

			if (customization.slot != slot) {
				continue;
			}

			// A null query accepts everything. Otherwise every comma-separated tag must match, and
			// an empty requiredTags passes. Tags are not trimmed, so "a, b" looks up " b" with its
			// space.
			if (tags == null) {
				valid.Add(customization);

				continue;
			} else {
				bool good = true;
				if (customization.requiredTags != string.Empty) {
					foreach (string tag in customization.requiredTags.Split(',')) {
						if (!tags.HasContextTag(tag)) {
							good = false;
							break;
						}
					}
				}

				if (good) {
					valid.Add(customization);
				}
			}
		}

		return valid;
	}
}

/*
 * Holds a crafting recipe: one output item and amount plus a list of ingredients, exposed to
 * MoonSharp Lua except where marked hidden. CanCraft counts each ingredient across the player's
 * inventory and an optional extra container. Pooled items count by stack size; others count one
 * per instance. Craft checks for room, reruns CanCraft, and takes ingredients from the player
 * first and the container second. It adds the output the same way and reports each outcome in a
 * popup. Register adds the recipe to the global list and, when asked, to the starting recipes.
 */
using System.Collections.Generic;
using MoonSharp.Interpreter;
using UnityEngine;

[MoonSharpUserData]
public class CraftingRecipe : MonoBehaviour {
	/// <summary>
	/// Serializable so ingredient lists can be edited on the component; Create is a shorthand
	/// constructor.
	/// </summary>
	[System.Serializable]
	[MoonSharpUserData]
	public class Ingredient {
		public BaseItem item;
		public int amount = 1;

		public static Ingredient Create(BaseItem item, int amount) {
			return new Ingredient() { item = item, amount = amount };
		}
	}

	public CraftingRecipe.Ingredient craftedItem;
	public List<CraftingRecipe.Ingredient> ingredients;
	public string recipeType = string.Empty;

	/// <summary>
	/// The room check fails only when no container is given, because Craft can overflow the output
	/// into the container. Example: needing 3 pooled ore, a player stack of 1 plus a container
	/// stack of 2 gives 3, which is enough.
	/// </summary>
	[MoonSharpHidden]
	public bool CanCraft(Player player, Container additional_container) {
		// If the player doesn't have room for the item...
		if (!player.GetInventory().CanAddItem(this.craftedItem.item, this.craftedItem.amount) && additional_container == null) {
			// Return that fact
			return false;
		}

		// Loop over ingredients
		foreach (Ingredient ingredient in this.ingredients) {
			// Each ingredient's total starts at zero; inventory and container amounts are summed
			// together.
			int counted_count = 0;
			
			BaseItem stack_item = null;
			// If the item is pooled...
			if (ingredient.item.pooled) {
				// Get total count from the player's inventory
				stack_item = player.GetInventory().GetItemByPrefab(ingredient.item);
				if (stack_item != null) {
					counted_count += stack_item.GetCount();
				}
			} else {
				// Otherwise, count individual items
				foreach (BaseItem actual_item in player.GetInventory().GetActualItemsList()) {
					// Non-pooled items are matched by their prefab, one count per instance.
					if (actual_item.GetPrefab() == ingredient.item) {
						counted_count += 1;
					}
				}
			}
			
			// If we've been supplied with an additional container...
			if (additional_container != null) {
				// If the item is pooled...
				if (ingredient.item.pooled) {
					// Get total count from the additional container's inventory
					stack_item = additional_container.GetItemByPrefab(ingredient.item);
					if (stack_item != null) {
						counted_count += stack_item.GetCount();
					}
				} else {
					// Otherwise, count individual items
					foreach (BaseItem actual_item in additional_container.GetActualItemsList()) {
						if (actual_item.GetPrefab() == ingredient.item) {
							counted_count += 1;
						}
					}
				}
			}
			
			// If our counted count is less than the required amount...
			if (counted_count < ingredient.amount) {
				// Return that fact
				return false;
			}
		}
		
		// Otherwise, return that we can craft this recipe
		return true;
	}

	/// <summary>
	/// Each path through the room check and CanCraft ends in a popup with an Okay button bound to
	/// the Accept hotkey.
	/// </summary>
	[MoonSharpHidden]
	public void Craft(Player player, Container additional_container) {
		// The popup manager is captured so the button callbacks can close the popup later.
		PopupManager popupManager = Globals.GetInstance().popup;

		// If the player doesn't have room for the item...
		if (!player.GetInventory().CanAddItem(this.craftedItem.item, this.craftedItem.amount) && additional_container == null) {
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

			popupManager.BeginPopup("No Room!");
			popupManager.AddWidget<PopupLabel>(string.Empty)
						.SetLabel("Not enough inventory space to craft " + this.craftedItem.item.GetItemName() + ".");
			popupManager.AddWidget<PopupSpacer>(string.Empty);
			popupManager.AddWidget<PopupButton>(string.Empty)
						.SetAlignment(TextAnchor.UpperRight)
						.SetHotkey("Accept")
						.SetLabel("Okay")
						.AddCallback(delegate(PopupButton button) {
				popupManager.ClosePopup();
			});
			popupManager.EndPopup();

			// Return that fact
			return;
		}

		// If the player meets our recipe's requirements...
		if (this.CanCraft(player, additional_container)) {
			// Remove all ingredients
			foreach (Ingredient ingredient in this.ingredients) {
				// RemoveItem is called once per unit; when the player's inventory has none left,
				// the rest come from the container. For example, amount 3 with 2 held by the
				// player takes 2 from the player and 1 from the container.
				for (int i = 0; i < ingredient.amount; i++) {
					if (player.GetInventory().RemoveItem(ingredient.item, false)) {
						continue;
					} else {
						if (additional_container != null) {
							// The container's result is not checked here; CanCraft already counted
							// enough across both sources.
							additional_container.RemoveItem(ingredient.item, false);
						} else {
							Debug.Log("Not enough ingredients to craft item.");

							return;
						}
					}
				}
			}

			// Add the crafted item
			for (int i = 0; i < this.craftedItem.amount; i++) {
				// Output is added unit by unit to the player, falling back to the container when
				// the player's AddItem fails.
				if (player.GetInventory().AddItem(this.craftedItem.item, false)) {
					continue;
				} else {
					if (additional_container != null && additional_container.AddItem(this.craftedItem.item, true)) {
						continue;
					} else {
						Debug.Log("Nowhere to put the crafted item!");

						return;
					}
				}
			}
			
			// Plays the crafted item's move sound on the item channel before the success popup.
			Globals.GetInstance().PlayGlobalSound(this.craftedItem.item.GetMoveSound(), "item");

			// Pop up notification
			popupManager.BeginPopup("Success!");
			popupManager.AddWidget<PopupLabel>(string.Empty)
						.SetLabel("You've successfully crafted " + this.craftedItem.item.GetItemName() + "!");
			popupManager.AddWidget<PopupSpacer>(string.Empty);
			popupManager.AddWidget<PopupButton>(string.Empty)
						.SetAlignment(TextAnchor.UpperRight)
						.SetHotkey("Accept")
						.SetLabel("Okay")
						.AddCallback(delegate(PopupButton button) {
				popupManager.ClosePopup();
			});
			popupManager.EndPopup();
		} else {
			// CanCraft failed, so nothing has been removed or added.
			Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");

			// Pop up notification
			popupManager.BeginPopup("Missing Ingredients!");
			popupManager.AddWidget<PopupLabel>(string.Empty)
						.SetLabel("You don't have the ingredients to craft " + this.craftedItem.item.GetItemName() + ".");
			popupManager.AddWidget<PopupSpacer>(string.Empty);
			popupManager.AddWidget<PopupButton>(string.Empty)
						.SetAlignment(TextAnchor.UpperRight)
						.SetHotkey("Accept")
						.SetLabel("Okay")
						.AddCallback(delegate(PopupButton button) {
				popupManager.ClosePopup();
			});
			popupManager.EndPopup();
		}
	}

	/// <summary>
	/// Returns the item name, with the amount appended only when more than one is made, e.g. "Rope
	/// (3)".
	/// </summary>
	[MoonSharpHidden]
	public string GetName() {
		string label = string.Empty;

		label += this.craftedItem.item.GetItemName();

		if (this.craftedItem.amount > 1) {
			label += " (" + this.craftedItem.amount + ")";
		}

		return label;
	}

	[MoonSharpHidden]
	public string GetDescription() {
		return this.craftedItem.item.GetDescription();
	}

	/// <summary>
	/// The Contains check keeps startingRecipes free of duplicates; the add to recipes has no such
	/// check here.
	/// </summary>
	public void Register(bool unlock = false) {
		if (unlock && !Globals.GetInstance().startingRecipes.Contains(this)) {
			Globals.GetInstance().startingRecipes.Add(this);
		}

		Globals.GetInstance().recipes.Add(this);
	}
}

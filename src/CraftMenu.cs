/*
 * Lists the recipes of a crafting station, shows the hovered recipe's description with
 * per-ingredient counts taken from that station, and crafts on left click. SetCraftingStation must
 * supply a station before hovering or clicking, because both read `_craftingStation`. Activate
 * resets the panel and list, and Deactivate drops the station reference.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CraftMenu : MenuScreen {
	public RecipeList recipeList;
	public Text itemName;
	public Text itemDescription;
	protected CraftingStation _craftingStation;
	
	/// <summary>
	/// Hands the station to the recipe list and moves input focus onto that list.
	/// </summary>
	public void SetCraftingStation(CraftingStation station) {
		_craftingStation = station;
		recipeList.SetCraftingStation(_craftingStation);
		SetInputFocus(recipeList);
	}
	
	public List<Image> windowImages;
	public Color highlightedColor = Color.white;
	public Color dehighlightedColor = Color.white;
	
	public override void Initialize(IngameMenu context) {
		base.Initialize(context);
		
		recipeList.Initialize();
		recipeList.onItemClicked += OnItemClicked;
		recipeList.onItemHover += OnItemHover;
	}
	
	public override void Activate() {
		base.Activate();
		// Passing null with hover false takes the "No item" branch, so no list item is needed
		// here.
		OnItemHover(null, false);
		
		recipeList.Activate();
		recipeList.Clear();
	}
	
	public override bool Deactivate() {
		recipeList.Deactivate();
		_craftingStation = null;
		return base.Deactivate();
	}
	
	public override void Think() {
	}
	
	public void OnItemClicked(BaseListItem<CraftingRecipe> item, PointerEventData.InputButton button) {
		if (button == PointerEventData.InputButton.Left) {
			// Crafts for the player using the station's item pool, then refreshes the list so
			// entries reflect the changed counts.
			item.GetItem().Craft(Globals.GetInstance().GetPlayer(), _craftingStation.itemPool);
			recipeList.Refresh();
		}
	}
	
	public void OnItemHover(BaseListItem<CraftingRecipe> item, bool hover) {
		if (hover && item.GetItem() != null) {
			itemName.text = item.GetItem().GetName();
			string text = item.GetItem().GetDescription() + "\n\nIngredients:\n";
			foreach(CraftingRecipe.Ingredient ingredient in item.GetItem().ingredients) {
				int count = _craftingStation.GetItemCount(ingredient.item);
				// Ingredients the station lacks are shown in red; for example, holding 1 of 3
				// needed gives "<color=#FF0000>Name (1/3)</color>".
				if (count < ingredient.amount) {
					text += "<color=#FF0000>";
				}
				text += ingredient.item.GetItemName()+" ("+count+"/"+ingredient.amount+")";
				if (count < ingredient.amount) {
					text += "</color>";
				}
				text += "\n";
			}
			itemDescription.text = text;
			foreach(Image image in windowImages) {
				image.color = highlightedColor;
			}
		}
		else {
			itemName.text = "No item";
			itemDescription.text = "No item selected.";
			foreach(Image image in windowImages) {
				image.color = dehighlightedColor;
			}
		}
	}
	
	public override void OnReceiveFocus() {
	}
	
	public override bool HandleInput() {
		if (GameInput.GetInstance().GetButtonDown("Cancel")) {
			// Cancel closes the whole in-game menu through the context, not just this screen.
			_context.Deactivate();
		}
		else if (GameInput.GetInstance().GetButtonDown("Interact") && !GameInput.GetInstance().joystickActive) {
			_context.Deactivate();
		}
		return false;
	}
}

/*
 * Lists the learned recipes whose recipeType matches the current crafting station's, sorted by
 * name, and titles the list with the station's name. SetCraftingStation stores the station and
 * refreshes the list; with no station, HasItems reports false.
 */
using System.Collections.Generic;
using UnityEngine;

public class RecipeList : BaseList<CraftingRecipe>
{
	protected CraftingStation _craftingStation;
	
	public override bool HasItems()
	{
		return _craftingStation != null;
	}
	
	public override List<CraftingRecipe> GetItems()
	{
		List<CraftingRecipe> recipes = new List<CraftingRecipe>();
		// Reads _craftingStation without a null check, so this relies on a station being set, as
		// HasItems reports.
		foreach (CraftingRecipe recipe in Globals.GetInstance().learnedRecipes)
		{
			if (recipe.recipeType == _craftingStation.recipeType)
				recipes.Add(recipe);
		}
		recipes.Sort(SortByName);
		return recipes;
	}
	
	public override string GetListName()
	{
		if (_craftingStation != null) return _craftingStation.GetStationName();
		return base.GetListName();
	}
	
	public CraftingStation GetCraftingStation()
	{
		return _craftingStation;
	}
	
	public void SetCraftingStation(CraftingStation station)
	{
		_craftingStation = station;
		Refresh();
	}
	
	public int SortByName(CraftingRecipe a, CraftingRecipe b)
	{
		int compare = a.GetName().CompareTo(b.GetName());
		if (compare != 0) return compare;
		return 0;
	}
}

/*
 * Tests learning and crafting a recipe through the game's own objects. A Topic with a RecipeNode
 * is handed to a TopicHandler, and a few frames let it add the recipe to Globals' learned list. A
 * CraftingStation's interact then opens the ingame menu's craft menu, and the test clicks its rows
 * as a player would. MakeRecipe builds each recipe as a component on a fresh GameObject, so the
 * asserts find and compare recipes by reference.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CraftingTests : GameTest
{
	/// <summary>
	/// A topic's RecipeNode teaches a recipe; the station's craft menu lists the learned recipes of
	/// its type, and clicking one takes the ingredients from the player, then from the station's
	/// pool, and gives the crafted item. Without the ingredients it only says so.
	/// </summary>
	[Fact]
	public void ALearnedRecipeIsCraftedAtItsStationFromInventoryAndPool()
	{
		Player player = StartLevel();
		Globals globals = Globals.GetInstance();
		IngameMenu menu = globals.GetDungeon().ingameMenu;
		BaseItem herb = MakeItem("Herb");
		BaseItem salve = MakeItem("Salve");
		CraftingRecipe recipe = MakeRecipe(salve, herb, 3, "bench");
		// A learned recipe of the "stove" type, so the bench's craft list can be shown to leave it
		// out.
		CraftingRecipe other = MakeRecipe(herb, salve, 1, "stove");
		globals.LearnRecipe(other);

		Topic topic = new GameObject("Lesson").AddComponent<Topic>();
		topic.gameObject.AddComponent<RecipeNode>().recipe = recipe;
		TopicHandler handler = new GameObject("Teacher").AddComponent<TopicHandler>();
		handler.SetTopic(topic, null, null);
		// The handler runs the topic over frames, so the learned list is checked only after the
		// engine has stepped.
		EngineHost.RunFrames(3);
		Assert.Contains(recipe, globals.learnedRecipes);

		GameObject bench = new GameObject("Bench");
		CraftingStation station = bench.AddComponent<CraftingStation>();
		station.recipeType = "bench";
		station.itemPool = bench.AddComponent<Container>();
		// Three herbs in all: one in the pool and two in the inventory. The recipe's amount of 3
		// can only be met by drawing on both sources.
		station.itemPool.AddItem(herb);
		player.GetInventory().AddItem(herb);
		player.GetInventory().AddItem(herb);

		station.OnInteract(player);
		Assert.Same(menu.craftMenu, menu.GetCurrentMenu());
		Assert.Null(menu.craftMenu.recipeList.GetListItemForItem(other));
		BaseListItem<CraftingRecipe> row = menu.craftMenu.recipeList.GetListItemForItem(recipe);
		Click(row);
		Assert.Equal("Success!", globals.popup.popupTitle.text);
		// Both sources end empty: the inventory gave two and the pool gave one, making the 3.
		Assert.Equal(0, player.GetInventory().GetItemCount(herb));
		Assert.Equal(0, station.itemPool.GetItemCount(herb));
		Assert.Equal(1, player.GetInventory().GetItemCount(salve));
		globals.popup.ClosePopup();

		// One herb is short of three, and the pool is now empty, so this click fails and leaves
		// both counts as they were.
		player.GetInventory().AddItem(herb);
		Click(row);
		Assert.Equal("Missing Ingredients!", globals.popup.popupTitle.text);
		Assert.Equal(1, player.GetInventory().GetItemCount(herb));
		Assert.Equal(1, player.GetInventory().GetItemCount(salve));
	}

	private CraftingRecipe MakeRecipe(BaseItem result, BaseItem ingredient, int amount, string type)
	{
		CraftingRecipe recipe = new GameObject(result.itemName + " Recipe").AddComponent<CraftingRecipe>();
		// The crafted item is an Ingredient of amount 1, so one craft gives exactly one salve.
		recipe.craftedItem = CraftingRecipe.Ingredient.Create(result, 1);
		recipe.ingredients = new List<CraftingRecipe.Ingredient> { CraftingRecipe.Ingredient.Create(ingredient, amount) };
		recipe.recipeType = type;
		return recipe;
	}
}

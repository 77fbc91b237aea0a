/*
 * Dialogue node that teaches the player a crafting recipe and completes.
 */
using UnityEngine;

public class RecipeNode : BaseTopicNode
{
	public CraftingRecipe recipe;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		Globals.GetInstance().LearnRecipe(recipe);
		Complete();
	}
}

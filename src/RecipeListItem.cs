/*
 * Shows a recipe's name, wrapped in red rich-text colour tags when the player cannot craft it from
 * the station's item pool.
 */
using UnityEngine;
using UnityEngine.UI;

public class RecipeListItem : BaseListItem<CraftingRecipe>
{
    public Text label;
    protected override void _UpdateText()
    {
        string label_text = string.Empty;
        // _context must be a RecipeList whose crafting station is set.
        bool can_craft = _item.CanCraft(Globals.GetInstance().GetPlayer(), (_context as RecipeList).GetCraftingStation().itemPool);
        if(!can_craft)
        {
            label_text += "<color=#FF0000>";
        }

        label_text += _item.GetName();

        if(!can_craft)
        {
            label_text += "</color>";
        }

        label.text = label_text;
    }
}

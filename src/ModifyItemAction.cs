using UnityEngine;
using MoonSharp.Interpreter;

// Give or take an item by specified count.
[MoonSharpUserDataAttribute]
public class ModifyItemAction : ConditionAction
{
	// The item to give.
	public BaseItem item;
	// How many of item to give?
	public string expression;

	// Target self instead of condition's character?
	public bool targetSelf;
	
	// Should we skip this if we don't have any of the item?
	public bool onlyIfStackAvailable;
	
	public ModifyItemAction()
	{
	}
	
	// Give or take items from target character.
	public override bool Execute(Condition condition, BaseCharacter target, VariableDefinitions vars)
	{
		if(targetSelf == true)
		{
			target = condition.GetCharacter();
		}
		
		// With onlyIfStackAvailable, a target holding none of the item is skipped while the action
		// still reports success.
		if(target.inventory.GetItemCount(item) == 0 && onlyIfStackAvailable == true)
		{
			return true;
		}
		
		VariableDefinitions expressionVars = new VariableDefinitions();
		if(vars != null)
		{
			expressionVars.AddVars(vars);
		}
		// ITEM_COUNT is the count before any change, so an expression like "-ITEM_COUNT" takes the
		// whole stack.
		expressionVars.AddVar("ITEM_COUNT", target.inventory.GetItemCount(item));
		
		// The expression is evaluated against the condition's character, even when the items go to
		// another target.
		int amount = (int)BaseEntity.EvaluateParam(
			expression,
			condition.GetCharacter(), 
			null,
			ParamEvalMode.Normal, 
			expressionVars,
			condition.GetVariables());

		// Each loop stops at the first failed remove or add. For example, -5 with 3 held removes
		// only 3.
		if(amount < 0)
		{
			for(int i = 0; i < Mathf.Abs(amount); ++i)
			{
				if(target.inventory.RemoveItem(item, false) == false)
				{
					break;
				}
			}
		}
		else
		{
			for(int i = 0; i < Mathf.Abs(amount); ++i)
			{
				if(target.inventory.AddItem(item, false) == null)
				{
					break;
				}
			}
		}
		
		return true;
	}
}

/*
 * Counts losses of requiredItem that happen under optional dungeon-tag and floor filters, and
 * stores the count in the condition state. OnLoseItem is registered as an item-loss callback on
 * Globals; on a counted loss it returns removeItem, otherwise false.
 */
using System;
using UnityEngine;

public class LoseItemCondition : BaseQuestCondition 
{
	public BaseItem requiredItem;
	public bool removeItem = false;

	public string requiredDungeonTags = string.Empty;
	/// <summary>
	/// A negative targetFloor turns the floor test off, and the default of -1 does so.
	/// </summary>
	public int targetFloor = -1;
	public Comparison targetFloorComparison = Comparison.Equals;
	
	public override int GetCurrentProgress(QuestManager.QuestConditionState state)
	{
		return state.currentValue;
	}

	public override void RegisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().AddItemLossCallback(this.requiredItem, this.OnLoseItem);
	}
	
	public override void UnregisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().RemoveItemLossCallback(this.requiredItem, this.OnLoseItem);
	}

	public bool ConditionsMet()
	{
		// An empty tag string skips this test; otherwise the current level must carry every listed
		// tag.
		if (!string.IsNullOrEmpty(this.requiredDungeonTags))
		{
			foreach (string dungeon_tag in this.requiredDungeonTags.Split(','))
				if (!Globals.GetInstance().GetDungeon().GetLevelType().HasDungeonTag(dungeon_tag))
					return false;
		}

		if (this.targetFloor >= 0)
		{
			// result starts true and is cleared when the floor satisfies the comparison, so true
			// here means failure. With targetFloor 3 and GreaterThan, floor 5 passes and floor 2
			// returns false.
			bool result = true;
			int level_num = Globals.GetInstance().GetDungeon().GetDungeonLevel();
			if (this.targetFloorComparison == Comparison.Equals)
			{
				if (level_num == this.targetFloor)
					result = false;
			}
			else if (this.targetFloorComparison == Comparison.NotEquals)
			{
				if (level_num != this.targetFloor)
					result = false;
			}
			else if (this.targetFloorComparison == Comparison.GreaterThan)
			{
				if (level_num > this.targetFloor)
					result = false;
			}
			else if (this.targetFloorComparison == Comparison.GreaterThanOrEqual)
			{
				if (level_num >= this.targetFloor)
					result = false;
			}
			else if (this.targetFloorComparison == Comparison.LessThan)
			{
				if (level_num < this.targetFloor)
					result = false;
			}
			else if (this.targetFloorComparison == Comparison.LessThanOrEqual)
			{
				if (level_num <= this.targetFloor)
					result = false;
			}
			if (result)
				return false;
		}

		return true;
	}

	public bool OnLoseItem(BaseItem item_instance)
	{
		if (this.ConditionsMet())
		{
			QuestManager.QuestConditionState state = this.GetState();
			state.IncrementValue(1);
			state.UpdateQuest();
			return this.removeItem;
		}
		return false;
	}
	
	public enum Comparison
	{
		Equals, NotEquals, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual
	}
}

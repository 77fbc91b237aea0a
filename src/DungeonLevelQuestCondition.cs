/*
 * Met while the current dungeon level has every tag in the comma-separated requiredDungeonTags;
 * progress is re-read each time a dungeon level starts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DungeonLevelQuestCondition : BaseQuestCondition 
{
	public string requiredDungeonTags = string.Empty;
	
	public override void RegisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().onDungeonLevelStarted += state.UpdateQuest;
	}
	
	public override void UnregisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().onDungeonLevelStarted -= state.UpdateQuest;
	}
	
	public override int GetCurrentProgress(QuestManager.QuestConditionState state)
	{
		if (Globals.GetInstance().GetDungeon() == null)
			return 0;
		List<string> tags = Globals.GetInstance().GetDungeon().GetLevelType().GetDungeonTags();
		// Each required tag is lowercased and trimmed before lookup, so " Cave" matches a level
		// tag "cave"; one missing tag gives 0.
		foreach (string tag_name in this.requiredDungeonTags.Split(','))
			if (!tags.Contains(tag_name.ToLower().Trim()))
				return 0;
		return 1;
	}
}

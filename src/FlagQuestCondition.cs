/*
 * Counts as done, with progress 1, while Globals holds requiredKey, and has its quest state
 * re-check whenever the key set changes.
 */
using UnityEngine;

public class FlagQuestCondition : BaseQuestCondition
{
	public string requiredKey = string.Empty;
	
	public override void RegisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().onKeysChanged += state.UpdateQuest;
	}
	
	public override void UnregisterState(QuestManager.QuestConditionState state)
	{
		Globals.GetInstance().onKeysChanged -= state.UpdateQuest;
	}
	
	public override int GetCurrentProgress(QuestManager.QuestConditionState state)
	{
		if (Globals.GetInstance().HasKey(this.requiredKey))
			return 1;
		else
			return 0;
	}
}

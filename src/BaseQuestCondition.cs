/*
 * Base for quest conditions. Subclasses supply progress and event hooks, while this class finds
 * the runtime state QuestManager keeps for it and formats its step text. By default it reports
 * zero progress, hooks nothing and is not player-specific.
 */
using UnityEngine;

public class BaseQuestCondition : MonoBehaviour 
{
	public delegate void Callback();
	
	public int requiredProgress = 1;
	public string stepDescription;
	
	public virtual bool IsPlayerSpecificCondition()
	{
		return false;
	}
	
	public QuestManager.QuestConditionState GetState()
	{
		// Returns null when the condition is not under a Quest, or when that quest's state has no
		// entry whose condition is this component.
		Quest quest = Util.FindInParent<Quest>(this.transform);
		if (quest == null)
			return null;
		QuestManager.QuestState quest_state = QuestManager.GetInstance().GetQuestState(quest);
		foreach (QuestManager.QuestConditionState condition_state in quest_state.GetConditionStates())
			if (condition_state.GetQuestCondition() == this)
				return condition_state;
		return null;
	}
	
	public virtual int GetCurrentProgress(QuestManager.QuestConditionState state)
	{
		return 0;
	}
	
	public virtual string GetFormattedDescription(QuestManager.QuestConditionState condition_state)
	{
		// With requiredProgress 3 and currentValue 1 this gives "desc (1/3)"; a target of 1 shows
		// the bare text.
		if (this.requiredProgress > 1)
		{
			return this.stepDescription + " (" + condition_state.currentValue + "/" + this.requiredProgress + ")";
		}
		return this.stepDescription;
	}
	
	public virtual void RegisterState(QuestManager.QuestConditionState state)
	{
		
	}
	
	public virtual void UnregisterState(QuestManager.QuestConditionState state)
	{
		
	}
}

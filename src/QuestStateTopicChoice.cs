/*
 * Shows a dialogue choice only while a quest is in one given completion state.
 */
using UnityEngine;

public class QuestStateTopicChoice : TopicChoice
{
	public Quest quest;
	public QuestManager.QuestState.QuestCompletionState state;

	public override bool IsValid(BaseCharacter initiator)
	{
		// The initiator plays no part; only the quest's global state counts.
		QuestManager.QuestState questState = QuestManager.GetInstance().GetQuestState(quest);
		return questState.GetQuestCompletionState() == state;
	}
}

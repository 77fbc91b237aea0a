/*
 * Chooses the next topic from a quest's completion state: not started, in progress, completed or
 * failed each map to their own topic. GetTopic does the mapping, IsValid accepts the transition
 * only when the mapping gives a topic, and Think switches to that topic.
 */
using UnityEngine;

public class QuestTopicTransition : TopicTransition
{
	public Quest quest;

	public Topic notStarted;
	public Topic inProgress;
	public Topic completed;
	public Topic failed;

	public Topic GetTopic()
	{
		// Without a quest there is no topic, so the transition is invalid.
		if (quest == null)
		{
			return null;
		}
		switch (QuestManager.GetInstance().GetQuestCompletionState(quest))
		{
			case QuestManager.QuestState.QuestCompletionState.NotStarted:
			{
				return notStarted;
			}
			case QuestManager.QuestState.QuestCompletionState.InProgress:
			{
				return inProgress;
			}
			case QuestManager.QuestState.QuestCompletionState.Completed:
			{
				return completed;
			}
			case QuestManager.QuestState.QuestCompletionState.Failed:
			{
				return failed;
			}
		}
		// Also reached for any state not listed above.
		return null;
	}

	public override bool IsValid(TopicHandler handler)
	{
		if (GetTopic() != null)
		{
			return true;
		}
		return false;
	}

	public override void Think()
	{
		if (GetTopic() != null)
		{
			// GetTopic runs again here, so the quest state is read a second time.
			_handler.SetTopic(GetTopic());
		}
	}
}

/*
 * Dialogue node that marks a quest complete, then advances the handler.
 */
using UnityEngine;

public class QuestCompleteNode : BaseTopicNode
{
	public Quest quest;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		QuestManager.GetInstance().CompleteQuest(quest);
		// Calls NextNode directly instead of Complete.
		_handler.NextNode();
	}
}

/*
 * Dialogue node that starts a quest, then advances the handler.
 */
using UnityEngine;

public class QuestStartNode : BaseTopicNode
{
	public Quest quest;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		QuestManager.GetInstance().StartQuest(quest);
		_handler.NextNode();
	}
}

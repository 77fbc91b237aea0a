/*
 * Dialogue node that sets a quest's current step and then advances the handler.
 */
using UnityEngine;

public class QuestSetStepNode : BaseTopicNode
{
	public Quest quest;
	public QuestStep step;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		QuestManager.GetInstance().SetStep(quest, step);
		_handler.NextNode();
	}
}

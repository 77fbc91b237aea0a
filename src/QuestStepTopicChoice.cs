/*
 * Shows a dialogue choice only while a quest's current step is a given step.
 */
using UnityEngine;

public class QuestStepTopicChoice : TopicChoice
{
	public Quest quest;
	public QuestStep step;

	public override bool IsValid(BaseCharacter initiator)
	{
		QuestStep currentStep = QuestManager.GetInstance().GetQuestState(quest).GetCurrentStep();
		return currentStep == step;
	}
}

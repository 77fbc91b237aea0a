using UnityEngine;

/// <summary>
/// On a kill, moves a quest to a given step and can then complete it or fail it.
/// </summary>
public class SetQuestStateOnKill : OnKill
{
	public Quest quest;
	public QuestStep step;
	public bool completeQuest = false;
	public bool failQuest = false;

	public override void OnKilled()
	{
		// The step is applied first when one is set. Completion then takes precedence over failure
		// when both flags are true.
		if (step != null)
			QuestManager.GetInstance().SetStep(quest, step);

		if (completeQuest)
			QuestManager.GetInstance().CompleteQuest(quest);
		else if (failQuest)
			QuestManager.GetInstance().FailQuest (quest);
	}
}

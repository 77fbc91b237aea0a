using UnityEngine;

public class ScheduleSetter : MonoBehaviour
{
    public NPCSchedule schedule;

    /// <summary>
    /// Applies only when every quest condition on this object has reached its required progress;
    /// with no conditions it always applies.
    /// </summary>
    public bool ShouldApply(NPC npc)
    {
        foreach (BaseQuestCondition condition in this.GetComponents<BaseQuestCondition>())
        {
            QuestManager.QuestConditionState state = new QuestManager.QuestConditionState(null, condition);
            int current = condition.GetCurrentProgress(state);
            if (current < condition.requiredProgress)
            {
                return false;
            }
        }

        return true;
    }
}

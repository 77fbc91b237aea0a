/*
 * Holds a schedule that applies only when every quest condition on this object has reached its
 * required progress.
 */
using UnityEngine;

public class ScheduleSetter : MonoBehaviour
{
    public NPCSchedule schedule;

    public bool ShouldApply(NPC npc)
    {
        // Progress is queried with null, and an object with no conditions always applies.
        foreach (BaseQuestCondition condition in this.GetComponents<BaseQuestCondition>())
        {
            int current = condition.GetCurrentProgress(null);
            if (current < condition.requiredProgress)
            {
                return false;
            }
        }

        return true;
    }
}

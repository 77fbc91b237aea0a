/*
 * Lists the quests that QuestManager has discovered, sorted so in-progress quests come first and
 * newer quests come before older ones.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class RequestList : BaseList<Quest>
{
    public override List<Quest> GetItems( )
    {
        // The sort below acts only on this new list.
        List<Quest> quests = new List<Quest>();
        foreach( Quest quest in QuestManager.GetInstance( ).GetDiscoveredQuests( ) )
        {
            quests.Add( quest );
        }

        quests.Sort( SortQuestList );

        return quests;
    }

    public override bool HasItems( )
    {
        return QuestManager.GetInstance().GetDiscoveredQuests().Count > 0;
    }

    public override string GetListName( )
    {
        return "Requests";
    }

    public int SortQuestList(Quest a, Quest b)
    {
        QuestManager.QuestState a_state = QuestManager.GetInstance().GetQuestState(a);
        QuestManager.QuestState b_state = QuestManager.GetInstance().GetQuestState(b);

        // For example, an in-progress quest sorts before a completed one whatever their times. Two
        // quests in the same state, or two states neither of which is in progress, fall through to
        // start time.
        if(a_state.GetQuestCompletionState() != b_state.GetQuestCompletionState())
        {
            if(a_state.GetQuestCompletionState() == QuestManager.QuestState.QuestCompletionState.InProgress)
            {
                return -1;
            }

            if(b_state.GetQuestCompletionState() == QuestManager.QuestState.QuestCompletionState.InProgress)
            {
                return 1;
            }

        }

        // The negated comparison gives descending start time, so the most recently started quest
        // comes first.
        return -a_state.questStartTime.CompareTo(b_state.questStartTime);
    }
}

/*
 * Shows a quest's name coloured by its state: the label's starting colour while in progress, grey
 * once completed and red for any other state.
 */
using UnityEngine;
using UnityEngine.UI;

public class RequestListItem : BaseListItem<Quest>
{
    public Text label;
    public GameObject equippedIndicator;

    protected Color _defaultColor;

    protected override void _Initialize()
    {
        // Captured once, so an in-progress entry can return to the label's original colour after
        // being grey or red.
        _defaultColor = label.color;
    }

    protected override void _UpdateText()
    {
        string label_text = string.Empty;

        // A null quest clears the text but leaves the label colour as it was.
        if(_item != null)
        {
            if(QuestManager.GetInstance().GetQuestState(_item).GetQuestCompletionState() == QuestManager.QuestState.QuestCompletionState.InProgress)
            {
                label.color = _defaultColor;
            }else if(QuestManager.GetInstance().GetQuestState(_item).GetQuestCompletionState() == QuestManager.QuestState.QuestCompletionState.Completed)
            {
                label.color = Color.grey;
            }else
            {
                label.color = Color.red;
            }

            label_text += _item.questName;
        }

        label.text = label_text;
    }
}

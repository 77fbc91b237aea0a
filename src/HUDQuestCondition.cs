/*
 * Fills one quest-condition row with its formatted description and a checked or unchecked mark.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

public class HUDQuestCondition : MonoBehaviour {
    public Sprite checkedSprite;
    public Image checkMark;
    public Text conditionText;
    public Sprite uncheckedSprite;


    public void SetState(QuestManager.QuestConditionState state, JournalUpdateEntry.JournalUpdateEntryType entry_type) {
        this.conditionText.text = state.GetQuestCondition().GetFormattedDescription(state);
        bool flag = false;
        // For a step-complete entry, a condition whose exact runtime type is BaseQuestCondition is
        // ticked even if not complete. Subclasses do not match, because the types are compared for
        // equality.
        if ((entry_type == JournalUpdateEntry.JournalUpdateEntryType.QuestStepComplete) && state.GetQuestCondition().GetType().Equals(typeof(BaseQuestCondition))) {
            flag = true;
        }
        if (flag || state.IsComplete()) {
            this.checkMark.sprite = this.checkedSprite;
        } else {
            this.checkMark.sprite = this.uncheckedSprite;
        }
    }
}

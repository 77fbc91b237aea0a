/*
 * Pop-up that shows a quest's name and a stacked list of its conditions, then hides itself.
 * Initialize must run first to fetch the animation and create the list. Show rebuilds the rows
 * from the template, sizes the background, plays the show animation and starts a hide timer.
 * Update counts that timer down, and Hide plays the hide animation, whose end calls Deactivate.
 * Deactivate switches the object off, clears the rows and fires the stored callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HUDQuestTracker : MonoBehaviour {
    protected HUDAnimation _animation;
    public HUDQuestCondition itemTemplate;
    public Text questNameLabel;
    protected List<HUDQuestCondition> _conditions;
    public Image background;
    /// <summary>
    /// Seconds left before Hide; at 0 or less no countdown runs.
    /// </summary>
    public float _hideTime;
    /// <summary>
    /// Callback passed to Show; Deactivate takes and clears it before calling it.
    /// </summary>
    protected Globals.Callback _completeCallback;

    public void ClearConditions() {
        foreach (HUDQuestCondition condition in this._conditions) {
            // Destroy is deferred, so each row is also deactivated and detached at once.
            UnityEngine.Object.Destroy(condition.gameObject);
            condition.gameObject.SetActive(false);
            condition.transform.SetParent(null);
        }
        this._conditions.Clear();
    }

    public void Deactivate() {
        // Cleared first so the end of the animation cannot call Deactivate a second time.
        this._animation.onAnimationEnd = null;
        base.gameObject.SetActive(false);
        this.ClearConditions();
        // The field is cleared before the call, so a callback that calls Show again keeps the new
        // callback that Show stores.
        Globals.Callback callback = this._completeCallback;
        this._completeCallback = null;
        if (callback != null) {
            callback();
        }
    }

    public HUDAnimation GetAnimation() {
        return this._animation;
    }

    public void Hide() {
        // Drops any earlier handler before adding Deactivate, so Deactivate is registered only
        // once.
        this._animation.onAnimationEnd = null;
        this._animation.Rewind();
        this._animation.onAnimationEnd += new HUDAnimation.Callback(this.Deactivate);
        this._animation.Play("Hide Quest Tracker");
    }

    public void Initialize() {
        this._animation = base.GetComponent<HUDAnimation>();
        this._conditions = new List<HUDQuestCondition>();
        this.itemTemplate.gameObject.SetActive(false);
        base.gameObject.SetActive(false);
    }

    public void Show(QuestManager.QuestState quest_state, JournalUpdateEntry.JournalUpdateEntryType entry_type, Globals.Callback complete_callback = null) {
        this._completeCallback = null;
        // Starts fully transparent. For a null quest, nothing else happens and the old callback
        // has already been cleared.
        base.GetComponent<CanvasGroup>().alpha = 0f;
        Quest quest = quest_state.GetQuest();
        if (quest != null) {
            this._completeCallback = complete_callback;
            float totalHeight = 0f;
            // Stays on screen 3 s normally and 0.5 s for a completed step.
            this._hideTime = 3f;
            if (entry_type == JournalUpdateEntry.JournalUpdateEntryType.QuestStepComplete) {
                this._hideTime = 0.5f;
            }
            this.ClearConditions();
            foreach (QuestManager.QuestConditionState state in quest_state.GetConditionStates()) {
                GameObject target = UnityEngine.Object.Instantiate(this.itemTemplate.gameObject);
                // Passing false keeps local values instead of world position; the local values are
                // then copied from the template.
                target.transform.SetParent(this.itemTemplate.transform.parent, false);
                Vector3 localPosition = this.itemTemplate.transform.localPosition;
                target.transform.localRotation = this.itemTemplate.transform.localRotation;
                target.transform.localScale = this.itemTemplate.transform.localScale;
                // Each row sits below the previous ones by their summed preferred text heights.
                // With heights 20 and 40, the rows start at y offsets 0 and -20, and the total
                // comes to 60.
                localPosition.y -= totalHeight;
                target.transform.localPosition = localPosition;
                HUDQuestCondition item = target.GetComponent<HUDQuestCondition>();
                item.SetState(state, entry_type);
                totalHeight += item.conditionText.preferredHeight;
                BaseQuestCondition questCondition = state.GetQuestCondition();
                this._conditions.Add(item);
                target.gameObject.SetActive(true);
            }
            // The background height is set to the total height of the rows.
            this.background.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
            // Drops a pending Deactivate from an earlier Hide, so a hide still in progress cannot
            // end this new showing.
            this._animation.onAnimationEnd = null;
            this._animation.Rewind();
            this._animation.Play("Show Quest Tracker");
            this.questNameLabel.text = quest.questName;
            base.gameObject.SetActive(true);
        }
    }

    public void Stop() {
        this._completeCallback = null;
        this._animation.onAnimationEnd = null;
        this._animation.Stop();
    }

    public void Update() {
        // The countdown pauses while the pause menu is open and uses RealTime for each step.
        if (!Globals.GetInstance().pauseMenu.IsActive() && (this._hideTime > 0f)) {
            this._hideTime -= RealTime.deltaTime;
            if (this._hideTime <= 0f) {
                // Hide runs only once, because _hideTime is no longer above 0 after it.
                this.Hide();
            }
        }
    }
}

/*
 * Shows one condition on the HUD. Initialize stores the condition, plays an add animation and sets
 * the name label. After that, Update rewrites the remaining-time label and the bar every frame
 * from the condition's primary timer. Initialize must run before the first Update, because Update
 * reads the stored condition without a null check.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDConditionDisplay : MonoBehaviour {
    public Text nameLabel;
    public Text timeLabel;
    public UIFillBar timeBar;
    protected int _barWidth;
    protected Condition _condition;

    public void Initialize(Condition condition) {
        this._condition = condition;
        // Only the first HUDAnimation found is played, inactive ones included because of the true
        // argument; the break stops the loop after one.
        foreach (HUDAnimation animation in base.GetComponentsInChildren<HUDAnimation>(true)) {
            animation.Play("Condition_Add");
            break;
        }
        this.nameLabel.text = this._condition.conditionName;
    }

    public Condition GetCondition() {
        return this._condition;
    }

    public void Update() {
        // A condition with no primary timer shows no time text and a full bar.
        if (this._condition.primaryTimerCondition == null) {
            this.timeLabel.text = string.Empty;
            this.timeBar.fillAmount = 1f;
        } else {
            float time_left = this._condition.primaryTimerCondition.GetTimeLeft();
            // Above 60 seconds the label is in minutes with one decimal, so 90 s shows "1.5 min".
            // At 60 s or less it shows seconds, such as "45.0 sec".
            if (time_left > 60f) {
                this.timeLabel.text = string.Format("{0:N1}", time_left / 60f) + " min";
            } else {
                this.timeLabel.text = string.Format("{0:N1}", time_left) + " sec";
            }
            // The bar covers only the last minute: 90 s is clamped to 60 and fills 1, while 30 s
            // fills 0.5.
            this.timeBar.fillAmount = Mathf.Min(60f, time_left) / 60f;
        }
    }
}

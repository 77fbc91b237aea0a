/*
 * Shows caption text for a limited time. ShowCaptions sets the text and the duration. Update shows
 * the display while time remains, counts down with RealTime.deltaTime and hides the display at
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;
public class CaptionsDisplay : MonoBehaviour {
    public Text captionsDisplay;
    public float timeToDisplay;

    public void OnDisable() {
        captionsDisplay.gameObject.SetActive(false);
        timeToDisplay = 0.0f;
    }

    public void Update() {
        // An active conversation hides the captions and discards any remaining time.
        if (Globals.GetInstance().GetDungeon() != null && Globals.GetInstance().GetDungeon().conversationTopicHandler != null && Globals.GetInstance().GetDungeon().conversationTopicHandler.IsActive()) {
            timeToDisplay = 0.0f;
            captionsDisplay.gameObject.SetActive(false);
            return;
        }

        if (captionsDisplay.gameObject.activeSelf && timeToDisplay <= 0) {
            captionsDisplay.gameObject.SetActive(false);
        } else if (!captionsDisplay.gameObject.activeSelf && timeToDisplay > 0) {
            captionsDisplay.gameObject.SetActive(true);
        }
        if (timeToDisplay > 0) {
            timeToDisplay -= RealTime.deltaTime;
        }
    }

    /// <summary>
    /// The default duration is 4 seconds; a new call replaces both the text and the remaining time.
    /// </summary>
    public void ShowCaptions(string captions, float duration = 4) {
        captionsDisplay.text = captions;
        timeToDisplay = duration;
    }
}

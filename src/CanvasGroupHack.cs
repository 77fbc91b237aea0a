/*
 * Forces the CanvasGroup to neither block raycasts nor accept interaction, and reapplies this
 * every frame over any other setting.
 */
using UnityEngine;

public class CanvasGroupHack : MonoBehaviour {
    protected CanvasGroup _canvasGroup;

    void Start() {
        _canvasGroup = GetComponent<CanvasGroup>();
    }

    void Update() {
        _canvasGroup.blocksRaycasts = false;
        _canvasGroup.interactable = false;
    }
}

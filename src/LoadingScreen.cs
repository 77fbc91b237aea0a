/*
 * A loading panel whose Show and Hide calls take effect only on a change of _isActive. Show mutes
 * sound at once and tweens music down over one second. Hide fades the panel out over a quarter
 * second and brings sound and music back, deactivating the panel when the fade completes. While
 * the panel is shown, Update changes the hint every ten seconds.
 */
using UnityEngine;
using UnityEngine.UI;

using Holoville.HOTween;
using Holoville.HOTween.Core;


public class LoadingScreen : MonoBehaviour
{
	public CanvasGroup panel;
	protected bool _isActive;
	public Text hintText;
	public float nextHint;

	public void Awake()
	{
		panel.gameObject.SetActive(false);
	}

	public void Show()
	{
		if (!_isActive)
		{
			_isActive = true;
			panel.gameObject.SetActive(true);
			panel.alpha = 1;
			Globals.GetInstance().soundFade = 0;

			// TimeScaleIndependentUpdate keeps these tweens running even when the game's time
			// scale is changed.
			HOTween.To(Globals.GetInstance(), 1,
				new TweenParms().Prop("musicFade", 0).UpdateType(UpdateType.TimeScaleIndependentUpdate));

			ShowNextHint();
		}
	}

	public bool IsActive()
	{
		return _isActive;
	}

	public void Hide()
	{
		if (_isActive)
		{
			_isActive = false;
			panel.alpha = 1;
			// Any earlier panel tween is killed so that it cannot fight the new fade, and alpha is
			// reset to 1 so the fade always starts from opaque.
			HOTween.Kill(panel);
			HOTween.To(
				panel, 0.25f,
				new TweenParms().Ease(EaseType.Linear).Prop("alpha", 0).OnComplete(OnFadedOut).UpdateType(UpdateType.TimeScaleIndependentUpdate)
			);
			HOTween.To(Globals.GetInstance(), 1,
				new TweenParms().Prop("soundFade", 1).UpdateType(UpdateType.TimeScaleIndependentUpdate));
			HOTween.To(Globals.GetInstance(), 1,
				new TweenParms().Prop("musicFade", 1).UpdateType(UpdateType.TimeScaleIndependentUpdate));
		}
	}

	public void OnFadedOut()
	{
		panel.gameObject.SetActive(false);
	}

	public void ShowNextHint()
	{
		hintText.text = Globals.GetInstance().GetLoadScreenHint();
		nextHint = 10.0f;
	}

	public void Update()
	{
		if (!_isActive)
		{
			return;
		}
		nextHint -= RealTime.deltaTime;
		if (nextHint <= 0)
		{
			ShowNextHint();
		}
	}
}

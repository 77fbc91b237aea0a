/*
 * Fades the shared fade panel's alpha to target over duration seconds. It can also drive music and
 * sound volume the opposite way. Activate takes the panel's current alpha as the start, so one
 * fade can follow another without a jump. Update interpolates on each unpaused frame, and Skip
 * jumps straight to the end state.
 */
using UnityEngine;

public class CA_Fade : CutsceneAction
{
	public Color color = Color.black;
	public float duration = 0.25f;
	protected float _age = 0f;
	protected float _startAmount = 0f;
	public float target = 0f;
	public bool fadeSound = false;

	public override void Activate()
	{
		_age = 0;
		// Keeps the panel's current alpha and applies this action's RGB, so only the tint changes
		// at once.
		color.a = Globals.GetInstance().fadePanel.color.a;
		Globals.GetInstance().fadePanel.color = color;
		_startAmount = Globals.GetInstance().fadePanel.color.a;
	}

	public override void Update()
	{
		// don't fade if world is paused
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		_age += RealTime.deltaTime;
		// A zero duration finishes on the first unpaused frame, which also avoids dividing by zero
		// below.
		if (duration == 0 || _age >= duration)
		{
			Globals.GetInstance().fadePanel.color = new Color(
                Globals.GetInstance().fadePanel.color.r,
                Globals.GetInstance().fadePanel.color.g,
                Globals.GetInstance().fadePanel.color.b,
                target);
			if (fadeSound)
			{
				// Audio moves opposite to the panel: a target of 1 (opaque) gives a fade value of
				// 0.
				Globals.GetInstance().musicFade = 1 - target;
				Globals.GetInstance().soundFade = 1 - target;
			}
			Complete();
		}
		else
		{
			Globals.GetInstance().fadePanel.color = new Color(
				Globals.GetInstance().fadePanel.color.r,
				Globals.GetInstance().fadePanel.color.g,
				Globals.GetInstance().fadePanel.color.b,
				Mathf.Lerp(_startAmount, target, _age / duration));
			if (fadeSound)
			{
				// Example: start 0, target 1, duration 0.25 and age 0.1 give t 0.4, so alpha is
				// 0.4 and the audio fade is 0.6.
				Globals.GetInstance().musicFade = Mathf.Lerp(1 - _startAmount, 1 - target, _age / duration);
				Globals.GetInstance().soundFade = Mathf.Lerp(1 - _startAmount, 1 - target, _age / duration);
			}
		}
	}

	public override void Skip()
	{
		    Globals.GetInstance().fadePanel.color = new Color(
		        Globals.GetInstance().fadePanel.color.r,
		        Globals.GetInstance().fadePanel.color.g,
		        Globals.GetInstance().fadePanel.color.b,
		        target);
		if (fadeSound)
		{
			Globals.GetInstance().musicFade = 1 - target;
			Globals.GetInstance().soundFade = 1 - target;
		}
		Complete();
	}
}

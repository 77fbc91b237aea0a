/*
 * Adds the clip to the player's view-effect Animation under a fixed name. It then drives the clip
 * by hand, setting its time from unpaused time each frame, and removes it when the clip ends.
 */
using UnityEngine;

public class CA_PlayViewEffect : CutsceneAction
{
	public AnimationClip clip;
	protected Animation _viewEffect;
	protected float _age = 0f;
	protected float _length = 0f;

	public override void Activate()
	{
		_viewEffect = Globals.GetInstance().GetPlayer().viewEffect.GetComponent<Animation>();
		_viewEffect.AddClip(clip, "cutscene_animation");
		_viewEffect.Rewind("cutscene_animation");
		_viewEffect.Play("cutscene_animation");
		_length = clip.length;
	}

	public override void Update()
	{
		// don't animate if world is paused
		if (Globals.GetInstance().GetWorldPaused())
		{
			return;
		}
		_age += RealTime.deltaTime;
		// Age is clamped to the clip length so the last sample lands exactly on the final frame.
		if (_age > _length)
		{
			_age = _length;
		}
		_viewEffect["cutscene_animation"].time = _age;
		_viewEffect.Sample();
		if (_age >= _length)
		{
			Complete();
			_viewEffect.RemoveClip("cutscene_animation");
		}
	}

	public override void Skip()
	{
		// Skip completes first, then samples the final frame and removes the clip, so the effect
		// ends in its finished pose.
		Complete();
		_viewEffect["cutscene_animation"].normalizedTime = 1f;
		_viewEffect.Sample();
		_viewEffect.Stop("cutscene_animation");
		_viewEffect.RemoveClip("cutscene_animation");
	}
}

/*
 * Plays a named legacy Animation clip and completes once the clip's length in scaled time has
 * passed.
 */
using UnityEngine;

public class CA_PlayAnimation : CutsceneAction
{
	public Animation animator;
	public string animationName = string.Empty;
	protected float _timeLeft;

	public override void Activate()
	{
		animator.Play(animationName);
		_timeLeft = animator[animationName].length;
	}

	public override void Update()
	{
		_timeLeft -= Time.deltaTime;
		if (_timeLeft <= 0)
		{
			Complete();
		}
	}

	public override void Skip()
	{
		// Skip samples the clip's last frame without completing. Deactivate later stops the clip
		// unless it loops, so a looping clip keeps playing after the step.
		animator[animationName].normalizedTime = 1f;
		animator.Sample();
	}

	public override void Deactivate()
	{
		if (animator[animationName].wrapMode != WrapMode.Loop)
		{
			animator.Stop(animationName);
		}
		base.Deactivate();
	}
}

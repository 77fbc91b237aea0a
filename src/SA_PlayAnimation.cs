using UnityEngine;

/// <summary>
/// Starts a scripted animation on the owner, either by clip or by name, with a crossfade, and
/// completes in the same call.
/// </summary>
public class SA_PlayAnimation : SpecialAttackAction
{
	public AnimationClip clip = null;
	public string animationName = string.Empty;
	public float crossfadeDuration = 0.25f;
	
	public override void Activate()
	{
		// The name is used only when no clip is assigned and the name is non-empty. In every other
		// case the clip field is passed, even if it is null.
		if (this.clip == null && !string.IsNullOrEmpty(this.animationName))
			this._context.GetOwner().PlayScriptedAnimationByName(this.animationName, this.crossfadeDuration);
		else
			this._context.GetOwner().PlayScriptedAnimation(this.clip, this.crossfadeDuration);
		Complete();
	}
}

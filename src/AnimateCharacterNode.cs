/*
 * Plays a scripted animation clip with a crossfade on the target character or, when no target is
 * set, on the handler's actor if it is a character, then completes at once.
 */
using UnityEngine;

public class AnimateCharacterNode : BaseTopicNode
{
	public BaseCharacter target;
	public AnimationClip clip;
	public float crossfadeDuration = 0.25f;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		if(target == null)
		{
			if(handler.GetActor() is BaseCharacter)
			{
				(handler.GetActor() as BaseCharacter).PlayScriptedAnimation(clip, crossfadeDuration);
			}
		}
		else
		{
			target.PlayScriptedAnimation(clip, crossfadeDuration);
		}
		Complete();
	}
}

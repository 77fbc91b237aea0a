/*
 * Dialogue node that sets whether the target is essential and completes.
 */
using UnityEngine;

public class SetEssentialNode : BaseTopicNode
{
	public BaseCharacter target;
	public bool essential = true;

	public override void Activate(TopicHandler handler)
	{
		target.essential = essential;
		// If it loses essential status while unconscious, it dies at once.
		if (!target.essential && !target.IsConscious())
		{
			target.Die();
		}
		Complete();
	}
}

/*
 * Dialogue node that kills its target and then completes.
 */
using UnityEngine;

public class KillNode : BaseTopicNode
{
	public BaseCharacter target;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		// HP is zeroed before Die, so the target has no health left when it dies.
		target.currentHP = 0;
		target.Die();
		target.Say("death");
		Complete();
	}
}

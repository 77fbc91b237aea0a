/*
 * Dialogue node that sets the target's HP to an exact value, 1 by default.
 */
using UnityEngine;

public class SetHPNode : BaseTopicNode
{
	public BaseCharacter target;
	public int value = 1;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		target.currentHP = value;
		Complete();
	}
}

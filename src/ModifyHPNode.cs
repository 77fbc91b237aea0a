/*
 * Dialogue node that changes the target's health by a signed amount and completes.
 */
using UnityEngine;

public class ModifyHPNode : BaseTopicNode
{
	public BaseCharacter target;
	public int amount;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		target.ModifyHealth(amount);
		Complete();
	}
}

/*
 * Dialogue node that wakes an unconscious but living character with 1 HP.
 */
using UnityEngine;

public class ReviveNode : BaseTopicNode
{
	public BaseCharacter target;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		// Dead or already conscious targets are left unchanged.
		if (!target.IsConscious() && target.IsAlive())
		{
			target.currentHP = 1;
			target.UpdateAnimation();
		}
		Complete();
	}
}

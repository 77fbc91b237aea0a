using UnityEngine;

/// <summary>
/// On a kill, starts a topic between a target object and the player, but only while the player is
/// still alive.
/// </summary>
public class ShowTopicOnKill : OnKill
{
	public GameObject target;
	public Topic topic;

	public override void OnKilled()
	{
		if (Globals.GetInstance().GetPlayer().IsAlive())
		{
			Globals.GetInstance().StartTopic(target, this.topic, Globals.GetInstance().GetPlayer());
		}
	}
}

/*
 * Switches the handler's actor to the assigned object, passing null when it is not a TopicActor,
 * then completes.
 */
using UnityEngine;

public class ChangeActorNode : BaseTopicNode
{
	public MonoBehaviour actor;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		handler.SetActor(actor as TopicActor);
		Complete();
	}
}

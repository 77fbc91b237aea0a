/*
 * Turns an Enemy actor to face a target object, or the initiator when no target object resolves,
 * then advances to the next node; other actors are left unturned.
 */
using UnityEngine;

public class ChangeDirectionNode : BaseTopicNode
{
	public GameObject target;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		if(handler.GetActor() is Enemy)
		{
			Enemy enemy = handler.GetActor() as Enemy;
			if(enemy != null)
			{
				GameObject targetObject = Globals.GetInstance().GetGameObject(target);
				if(targetObject == null)
				{
					if(handler.GetInitiator() != null)
					{
						// LookRotation of the vector from enemy to initiator, with world up, gives
						// the desired facing.
						enemy.SetDesiredDirection(Quaternion.LookRotation(handler.GetInitiator().transform.position - enemy.transform.position, Vector3.up));
					}
				}
				else
				{
					enemy.SetDesiredDirection(Quaternion.LookRotation(targetObject.transform.position - enemy.transform.position, Vector3.up));
				}
			}
		}
		_handler.NextNode();
	}
}

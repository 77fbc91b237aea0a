/*
 * Sets or clears a flag, either globally or on the initiator, then advances the handler at once. A
 * local flag change is applied only when the initiator is a Player; for any other initiator,
 * nothing changes.
 */
using UnityEngine;

public class FlagTopicNode : BaseTopicNode
{	
	public string flag;
	public bool globalFlag;
	public bool remove;
	
	public override void Activate (TopicHandler handler) 
	{
		base.Activate(handler);
		
		if(globalFlag)
		{
			if(remove)
			{
				Globals.GetInstance().RemoveKey(flag);
			}
			else
			{
				Globals.GetInstance().AddKey(flag);
			}
		}
		else
		{
			if(_handler.GetInitiator() is Player)
			{
				if(remove)
				{
					(_handler.GetInitiator() as Player).RemoveKey(flag);
				}
				else
				{
					(_handler.GetInitiator() as Player).AddKey(flag);
				}
			}
		}
		
		_handler.NextNode();
	}
}

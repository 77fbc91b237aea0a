/*
 * Adds the buff to the game-wide buff set, or removes it when remove is set, then completes
 * immediately.
 */
using UnityEngine;

public class GlobalBuffNode : BaseTopicNode 
{
	public BaseBuff buff;
	public bool remove;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		if(!remove)
		{
			Globals.GetInstance().AddGlobalBuff(buff);
		}
		else
		{
			Globals.GetInstance().RemoveGlobalBuff(buff);
		}

		Complete();
	}
}

using UnityEngine;

// Topic transition that is valid if the player has a specified flag.
public class FlagTopicTransition : TopicTransition
{
	public string requiredFlag;
	public bool globalFlag;
	
	// Delegate
	public override bool IsValid(TopicHandler handler)
	{
		if(globalFlag)
		{
			if(Globals.GetInstance().HasKey(requiredFlag))
			{
				return true;
			}
		}
		else
		{	
			// Non-player initiators can never meet a per-player flag.
			if(!(handler.GetInitiator() is Player))
			{
				return false;
			}
			else if((handler.GetInitiator() as Player).HasKey(requiredFlag))
			{
				return true;
			}
		}

		return false;
	}
}

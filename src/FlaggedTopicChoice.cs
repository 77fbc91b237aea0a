using UnityEngine;

// Classes and methods to deal with conditional topic choices.
public class FlaggedTopicChoice : TopicChoice
{
	public bool globalFlag;
	public string requiredFlag = "";

	// Delegate
	public override bool IsValid(BaseCharacter initiator)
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
			// Non-player initiators never pass a per-player flag check.
			if(!(initiator is Player))
			{
				return false;
			}
			else if((initiator as Player).HasKey(requiredFlag))
			{
				return true;
			}
		}
		
		return false;
	}
}

/*
 * Valid only while the courier run box holds at least one item.
 */
using UnityEngine;


public class CourierRunTransition : TopicTransition 
{
	public override bool IsValid(TopicHandler handler)
	{	
		if(Globals.GetInstance().courierRunBox.GetItems(false).Count > 0)
		{
			return true;
		}
		
		return false;
	}
}

using UnityEngine;

// A Topic node that navigates to the home page.
public class GoHomeNode : BaseTopicNode
{
	// Activates the node.
	public override void Activate (TopicHandler handler) 
	{
		base.Activate(handler);
		Globals.GetInstance().GoHome();
		// The handler is deactivated directly and the node is never completed.
		handler.Deactivate();
	}
}

using UnityEngine;

// Topic node that changes the door lock state.
public class ChangeLockNode : BaseTopicNode
{
	public RoomExit exit;
	public int lockLevel;

	// Activates the node, changing the door lock state.
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);

		// A missing door leaves the exit untouched but the node still completes, so the topic
		// never stalls here.
		if(exit.door != null)
		{
			exit.door.lockLevel = lockLevel;
			// Tag and minimap are refreshed after the level changes so both show the new lock
			// state.
			exit.door.UpdateTag();
			exit.door.UpdateMinimapDisplay();
		}

		Complete ();
	}
}

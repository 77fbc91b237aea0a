/*
 * Dialogue node that sets or clears the speaker name shown by the handler.
 */
using UnityEngine;

public class NameChangeNode : BaseTopicNode
{
	public string displayedName = string.Empty;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		// An empty name restores the default speaker name.
		if (displayedName == string.Empty)
		{
			handler.ResetSpeakerName();
		}
		else
		{
			handler.SetSpeakerName(displayedName);
		}
		Complete();
	}
}

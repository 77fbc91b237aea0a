using UnityEngine;

/// <summary>
/// A line of topic text, said by the actor with its sound. The handler decides when the line is
/// over: a menu-based handler waits for the player, the others for the actor to finish saying it.
/// </summary>
public class TopicNode : BaseTopicNode
{
	public string topicText = string.Empty;
	public AudioClip topicSound;

	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		handler.ShowText(topicText, topicSound);
	}
}

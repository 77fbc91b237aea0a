using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Moves a topic that has no choices on to one of topicDestinations, picked at random; with no
/// destinations the conversation ends. Subclasses make it apply only under a condition.
/// </summary>
public class TopicTransition : BaseTopicTransition
{
	public List<Topic> topicDestinations = new List<Topic>();

	public override bool IsValid(TopicHandler handler)
	{
		return true;
	}

	/// <summary>
	/// The handler calls this every frame while the transition is current, so the topic changes
	/// on the first frame after the transition is activated.
	/// </summary>
	public override void Think()
	{
		_handler.SetTopic(Util.GetRandom(topicDestinations));
	}
}

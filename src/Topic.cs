using UnityEngine;

/// <summary>
/// One topic of a conversation, computer screen, bark or scripted sequence. Its nodes
/// (BaseTopicNode), choices (TopicChoice) and transitions (BaseTopicTransition) are components on
/// the same object, used in component order; topics under it are separate topics (the pages of a
/// ProceduralTextTopic, for one). A TopicHandler plays it.
/// </summary>
public class Topic : MonoBehaviour
{
	/// <summary>
	/// Called once before the topic is first used (Computer does it on Start or when it picks a
	/// topic). A topic that builds its nodes and choices at run time does it here; a topic made in
	/// the editor is complete as it is and has nothing to build.
	/// </summary>
	public virtual void Initialize()
	{
	}
}

using UnityEngine;

// Topic node that enables branched subconversations.
public class ConversationNode : BaseTopicNode
{
	public Topic topic;
	public MonoBehaviour actor;
	
	// Overridden from BaseTopicNode
	// Activates the node.
	public override void Activate (TopicHandler handler) 
	{
		base.Activate(handler);
		// The subconversation ends and completes this node; this subscription is never removed
		// here.
		Globals.GetInstance().GetDungeon().conversationTopicHandler.onConversationEnd += Complete;
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, actor as TopicActor, handler.GetInitiator());
	}
}

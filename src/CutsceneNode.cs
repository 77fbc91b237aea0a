/*
 * Plays a cutscene partway through a topic, then resumes the same topic at the next node. Activate
 * caches the handler, initiator, actor and node index, and temporarily replaces the handler's
 * end-of-conversation callback with PlayCutscene. It then ends the conversation. When the cutscene
 * finishes, the original callback is restored and the topic is set again from the following node.
 */
using UnityEngine;

public class CutsceneNode : BaseTopicNode
{
	public Cutscene cutscene;
	protected Cutscene _cutscene;
	protected TopicHandler _cachedHandler;
	protected BaseCharacter _initiator;
	protected TopicActor _actor;
	protected int _currentNode;
	protected TopicHandler.Callback _onConversationEnd;
	
	public override void Activate (TopicHandler handler)
	{
		base.Activate(handler);
		
		_cachedHandler = handler;
		_initiator = handler.GetInitiator();
		_actor = handler.GetActor();
		_currentNode = _handler.GetNodeIndex();
		// Assignment rather than += replaces every listener, so only PlayCutscene runs when the
		// conversation ends; the saved value is put back in OnCutsceneComplete.
		_onConversationEnd = _handler.onConversationEnd;
		_handler.onConversationEnd = PlayCutscene;
		
		_handler.EndConversation();
	}
	
	public void PlayCutscene()
	{
		_cutscene = Globals.GetInstance().cutscene.LoadCutscene(cutscene);
		_cutscene.onComplete += OnCutsceneComplete;
		
		// A conversation handler holds the camera, so the camera is handed back to the player in
		// first person before the cutscene plays.
		if(_cachedHandler is ConversationTopicHandler)
		{
			Globals.GetInstance().GetMainCamera().transform.parent = Globals.GetInstance().GetPlayer().transform;
			Globals.GetInstance().GetMainCamera().CheckParentChange ();
			Globals.GetInstance().GetPlayer().SetThirdPerson(false);
		}

		Globals.GetInstance().cutscene.Play();
	}
	
	public void OnCutsceneComplete()
	{
		Complete();
		
		if(_cutscene != null)
		{
			_cutscene.onComplete -= OnCutsceneComplete;
		}
		
		_cutscene = null;
		
		_cachedHandler.onConversationEnd = _onConversationEnd;
		_onConversationEnd = null;
		// Resumes one node past this one; for example a cutscene at node 3 continues the topic at
		// node 4.
		_cachedHandler.SetTopic(GetComponent<Topic>(), _actor, _initiator, _currentNode+1);
		_cachedHandler = null;
		_initiator = null;
		_actor = null;
		_currentNode = -1;
	}
	
	public override bool IsSkippable()
	{
		return false;
	}
}

/*
 * Ends the current conversation, plays a cutscene, and afterwards opens a randomly chosen
 * destination topic with the same actor and initiator. Unlike the node version, it adds
 * PlayCutscene to the end callback and removes it when fired, so other listeners still run.
 */
using UnityEngine;

public class CutsceneTransition : TopicTransition 
{
	public Cutscene cutscene;
	protected TopicHandler _cachedHandler;
	protected BaseCharacter _initiator;
	protected TopicActor _actor;
	protected bool _cutsceneStarted;
	
	public override void Activate(TopicHandler handler)
	{
		base.Activate(handler);
		
		_cachedHandler = handler;
		_initiator = handler.GetInitiator();
		_actor = handler.GetActor();
		_cutsceneStarted = false;
		
		_handler.onConversationEnd += PlayCutscene;
		_handler.EndConversation();
	}

	public void PlayCutscene()
	{
		_cachedHandler.onConversationEnd -= PlayCutscene;

		Cutscene c = Globals.GetInstance().cutscene.LoadCutscene(cutscene);
		c.onComplete += OnCutsceneComplete;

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
		// With no destinations, the conversation simply stays ended after the cutscene.
		if(topicDestinations.Count > 0)
		{
			_cachedHandler.SetTopic(Util.GetRandom(topicDestinations), _actor, _initiator);
		}

		// Cleanup cached references.
		_cachedHandler = null;
		_initiator = null;
		_actor = null;
	}

	// Overridden from BaseTopicTransition
	// Think
	public override void Think()
	{
	}
	
	// Delegate
	public override bool IsValid(TopicHandler handler)
	{
		return true;
	}
}

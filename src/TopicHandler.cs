using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays a topic: its nodes are activated one after another, each one moving on once it is
/// complete; when the last is done a valid transition picks the next topic, and with none the
/// conversation ends and the handler lets go of its actor and initiator. Lines of text last as
/// long as the actor takes to say them. Base of NPCBarker, ScriptedSequenceTopicHandler and
/// MenuBasedTopicHandler.
/// </summary>
public class TopicHandler : MonoBehaviour
{
	public delegate void Callback();

	/// <summary>
	/// Called each time the handler is deactivated. A field rather than an event, so a node can
	/// swap it out and put it back (CutsceneNode).
	/// </summary>
	public Callback onConversationEnd;

	protected Topic _currentTopic;
	protected TopicActor _actor;
	protected BaseCharacter _initiator;
	protected BaseTopicNode[] topicNodes;
	protected int _currentTopicNodeIndex;
	protected BaseTopicTransition _currentTransition;
	protected bool _active;
	// Seconds left of the line being said by the actor.
	protected float _lineTime;
	protected List<QueuedTopic> _queuedTopics;

	protected class QueuedTopic
	{
		public Topic topic;
		public TopicActor actor;
		public BaseCharacter initiator;
	}

	public virtual void Awake()
	{
		topicNodes = new BaseTopicNode[0];
		_queuedTopics = new List<QueuedTopic>();
	}

	/// <summary>
	/// Thinks while active; once idle, plays the next topic that QueueOrPlayTopic held back.
	/// </summary>
	public void Update()
	{
		if(_active)
		{
			Think();
		}
		else if(_queuedTopics.Count > 0)
		{
			QueuedTopic next = _queuedTopics[0];
			_queuedTopics.RemoveAt(0);
			SetTopic(next.topic, next.actor, next.initiator);
		}
	}

	public bool IsActive()
	{
		return _active;
	}

	public BaseCharacter GetInitiator()
	{
		return _initiator;
	}

	public TopicActor GetActor()
	{
		return _actor;
	}

	public int GetNodeIndex()
	{
		return _currentTopicNodeIndex;
	}

	public virtual void Activate()
	{
		_active = true;
	}

	/// <summary>
	/// Unloads the topic, lets go of the actor and initiator, then calls onConversationEnd.
	/// </summary>
	public virtual void Deactivate()
	{
		UnloadTopic();
		if(_actor != null)
		{
			_actor.OnBecomeNonActor(this);
		}
		_actor = null;
		_initiator = null;
		_active = false;

		if(onConversationEnd != null)
		{
			onConversationEnd();
		}
	}

	/// <summary>
	/// Plays the topic from node start_node, activating the handler if it is idle. While a topic
	/// is playing, a null actor or initiator keeps the current one, so transitions can pass the
	/// topic alone. A null topic ends the conversation.
	/// </summary>
	public virtual void SetTopic(Topic topic, TopicActor actor = null, BaseCharacter initiator = null, int start_node = 0)
	{
		if(topic == null)
		{
			if(_currentTopic != null)
			{
				UnloadTopic();
				EndConversation();
			}
			return;
		}

		bool was_active = _active;
		if(was_active)
		{
			if(actor == null)
			{
				actor = _actor;
			}
			if(initiator == null)
			{
				initiator = _initiator;
			}
			UnloadTopic();
		}
		else
		{
			Activate();
		}

		_initiator = initiator;
		if(!was_active || actor != _actor)
		{
			SetActor(actor);
		}
		_currentTopic = topic;
		InitializeTopic(start_node);
	}

	/// <summary>
	/// Plays the topic now if the handler is idle, else once the current one has ended.
	/// </summary>
	public void QueueOrPlayTopic(Topic topic, TopicActor actor, BaseCharacter initiator)
	{
		if(_active)
		{
			QueuedTopic queued = new QueuedTopic();
			queued.topic = topic;
			queued.actor = actor;
			queued.initiator = initiator;
			_queuedTopics.Add(queued);
			return;
		}
		SetTopic(topic, actor, initiator);
	}

	/// <summary>
	/// Reads the nodes of the current topic and activates node start_node.
	/// </summary>
	public virtual void InitializeTopic(int start_node = 0)
	{
		topicNodes = _currentTopic.GetComponents<BaseTopicNode>();
		_currentTransition = null;
		_currentTopicNodeIndex = start_node - 1;
		NextNode();
	}

	/// <summary>
	/// Deactivates the topic's nodes and its running transition and forgets the topic.
	/// </summary>
	public virtual void UnloadTopic()
	{
		if(_currentTransition != null)
		{
			_currentTransition.Deactivate();
			_currentTransition = null;
		}
		foreach(BaseTopicNode node in topicNodes)
		{
			node.Deactivate();
		}
		topicNodes = new BaseTopicNode[0];
		_currentTopicNodeIndex = 0;
		_currentTopic = null;
		_lineTime = 0f;
	}

	public void SetActor(TopicActor actor)
	{
		if(_actor != null)
		{
			_actor.OnBecomeNonActor(this);
		}
		_actor = actor;
		OnSetActor(actor);
	}

	public virtual void OnSetActor(TopicActor actor)
	{
		if(actor != null)
		{
			actor.OnBecomeActor(this);
		}
	}

	/// <summary>
	/// Handlers that show a speaker's name show this one; the others have none to show.
	/// </summary>
	public virtual void SetSpeakerName(string speaker_name)
	{
	}

	/// <summary>
	/// Names the actor as the speaker again, or no one when there is no actor.
	/// </summary>
	public virtual void ResetSpeakerName()
	{
		if(_actor != null)
		{
			SetSpeakerName(_actor.GetActorName());
		}
		else
		{
			SetSpeakerName(string.Empty);
		}
	}

	/// <summary>
	/// The actor says the line; it lasts as long as the sound, so a line without one is over at
	/// once.
	/// </summary>
	public virtual void ShowText(string text, AudioClip clip)
	{
		_lineTime = 0f;
		if(_actor != null)
		{
			_lineTime = _actor.PlayTopicSound(clip, this);
		}
	}

	/// <summary>
	/// Activates the next node; past the last one the topic transitions.
	/// </summary>
	public virtual void NextNode()
	{
		_lineTime = 0f;
		_currentTopicNodeIndex++;
		if(_currentTopicNodeIndex < topicNodes.Length)
		{
			topicNodes[_currentTopicNodeIndex].Activate(this);
		}
		else
		{
			TransitionTopic();
		}
	}

	/// <summary>
	/// Activates the first transition of the topic that is valid; it stays current, thinking each
	/// frame, until it sets a new topic. With none valid the conversation ends.
	/// </summary>
	public void TransitionTopic()
	{
		foreach(BaseTopicTransition transition in _currentTopic.GetComponents<BaseTopicTransition>())
		{
			if(transition.IsValid(this))
			{
				// Set before Activate, which may already move on to another topic.
				_currentTransition = transition;
				transition.Activate(this);
				return;
			}
		}
		SetTopic(null);
	}

	public virtual void EndConversation()
	{
		Deactivate();
	}

	/// <summary>
	/// Whether the current node is done and the handler moves on: a node that completed, or a line
	/// of text once the actor has said it.
	/// </summary>
	public virtual bool ShouldSkipNode()
	{
		BaseTopicNode node = topicNodes[_currentTopicNodeIndex];
		return node.IsComplete() || (node is TopicNode && _lineTime <= 0f);
	}

	/// <summary>
	/// Whether the player's input may act on the topic: nothing else holds the input focus and no
	/// menu, popup or pause holds the game.
	/// </summary>
	public virtual bool IsReadyForInput()
	{
		return GameInput.GetInstance().GetFocusedInputReceiver() == null && !Globals.GetInstance().GetLogicPaused();
	}

	/// <summary>
	/// Runs the current transition, or the current node and moves on when it is done. A topic
	/// whose actor is knocked out or killed ends, unless its current node is not skippable.
	/// Returns whether the handler is still active.
	/// </summary>
	public virtual bool Think()
	{
		if(!_active)
		{
			return false;
		}

		BaseTopicNode node = GetCurrentNode();
		if(_currentTopic != null && _actor is BaseCharacter && !(_actor as BaseCharacter).IsConscious() && (node == null || node.IsSkippable()))
		{
			SetTopic(null);
			return _active;
		}

		if(_currentTransition != null)
		{
			_currentTransition.Think();
			return _active;
		}

		if(node == null)
		{
			return _active;
		}

		node.Think();
		if(_lineTime > 0f)
		{
			_lineTime -= Time.deltaTime;
		}
		// The node may have changed the topic while thinking.
		if(node == GetCurrentNode() && ShouldSkipNode())
		{
			NextNode();
		}
		return _active;
	}

	protected BaseTopicNode GetCurrentNode()
	{
		if(_currentTopicNodeIndex < 0 || _currentTopicNodeIndex >= topicNodes.Length)
		{
			return null;
		}
		return topicNodes[_currentTopicNodeIndex];
	}
}

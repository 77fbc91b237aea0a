using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

/// <summary>
/// A topic handler with a menu on screen: each line shows in conversationText and waits for the
/// player to press Accept, the speaker's name shows in speakerName, and once the last node is done
/// the topic's valid choices are listed in choiceList for the player to pick. The cursor is free
/// while it is active. Base of ConversationTopicHandler and ComputerTopicHandler.
/// </summary>
public class MenuBasedTopicHandler : TopicHandler
{
	public Text conversationText;
	public Text speakerName;
	public GameObject topicTextContainer;
	public BaseList<TopicChoice> choiceList;

	// Set while a topic is open on screen, cleared when the handler is deactivated.
	protected bool _initialized;

	public override void Awake()
	{
		base.Awake();
		choiceList.Initialize();
		choiceList.onItemClicked += OnChoiceClicked;
		choiceList.gameObject.SetActive(false);
		topicTextContainer.SetActive(false);
	}

	public override void Activate()
	{
		base.Activate();
		Globals.GetInstance().PushCursorUnlock();
	}

	public override void Deactivate()
	{
		_initialized = false;
		topicTextContainer.SetActive(false);
		SetSpeakerName(string.Empty);
		Globals.GetInstance().PopCursorUnlock();
		base.Deactivate();
	}

	public override void InitializeTopic(int start_node = 0)
	{
		_initialized = true;
		base.InitializeTopic(start_node);
	}

	/// <summary>
	/// Clears the text and takes the choices off the screen.
	/// </summary>
	public override void UnloadTopic()
	{
		choiceList.Clear();
		choiceList.gameObject.SetActive(false);
		GameInput.GetInstance().UnregisterInputFocusRoot(choiceList);
		conversationText.text = string.Empty;
		base.UnloadTopic();
	}

	/// <summary>
	/// A new actor is named as the speaker.
	/// </summary>
	public override void OnSetActor(TopicActor actor)
	{
		base.OnSetActor(actor);
		ResetSpeakerName();
	}

	public override void SetSpeakerName(string speaker_name)
	{
		if(speakerName != null)
		{
			speakerName.text = speaker_name;
		}
	}

	public override void ShowText(string text, AudioClip clip)
	{
		ShowCaption(text);
		base.ShowText(text, clip);
	}

	public virtual void ShowCaption(string text)
	{
		topicTextContainer.SetActive(true);
		conversationText.text = text;
	}

	/// <summary>
	/// The choices of the current topic that are valid for the initiator, in component order.
	/// </summary>
	public List<TopicChoice> GetChoices()
	{
		List<TopicChoice> choices = new List<TopicChoice>();
		foreach(TopicChoice choice in _currentTopic.GetComponents<TopicChoice>())
		{
			if(choice.IsValid(_initiator))
			{
				choices.Add(choice);
			}
		}
		return choices;
	}

	/// <summary>
	/// Lists the valid choices; the list is shown, and takes the gamepad's input, only when there
	/// are some.
	/// </summary>
	public virtual void ShowChoices()
	{
		List<TopicChoice> choices = GetChoices();
		choiceList.Clear();
		foreach(TopicChoice choice in choices)
		{
			choiceList.AddItem(choice);
		}
		choiceList.gameObject.SetActive(choices.Count > 0);
		choiceList.RepositionItems();
		if(choices.Count > 0)
		{
			GameInput.GetInstance().RegisterInputFocusRoot(choiceList);
		}
	}

	/// <summary>
	/// Past the last node, a topic with choices waits for one to be picked; the last line stays
	/// on screen above them.
	/// </summary>
	public override void NextNode()
	{
		if(_currentTopicNodeIndex + 1 >= topicNodes.Length && GetChoices().Count > 0)
		{
			_currentTopicNodeIndex = topicNodes.Length;
			ShowChoices();
			return;
		}
		base.NextNode();
	}

	/// <summary>
	/// Picking a choice plays its topic, or ends the conversation if it has none.
	/// </summary>
	public void OnChoiceClicked(BaseListItem<TopicChoice> list_item, PointerEventData.InputButton button)
	{
		SetTopic(list_item.GetItem().choiceTopic);
	}

	/// <summary>
	/// Only a completed node moves on by itself: lines of text wait for the player.
	/// </summary>
	public override bool ShouldSkipNode()
	{
		return topicNodes[_currentTopicNodeIndex].IsComplete();
	}

	/// <summary>
	/// Accept ends the line of text on screen.
	/// </summary>
	public override bool Think()
	{
		if(!base.Think())
		{
			return false;
		}

		BaseTopicNode node = GetCurrentNode();
		if(node is TopicNode && IsReadyForInput() && GameInput.GetInstance().GetButtonDown("Accept"))
		{
			node.Complete();
		}
		return _active;
	}
}

/*
 * Drives a computer-terminal version of the menu topic handler, revealing each topic as a timed
 * sequence: header, then text, then choices and a blinking prompt. SetTopic and NextNode restart
 * the sequence through AnimateScreen, and Think steps it forward using the shared state and
 * nextState fields. Nodes that finish on activation are chained through NextNode until one needs
 * the player or the nodes run out. Input is accepted only once the sequence reaches its final
 * state of -1.
 */
using UnityEngine;

public class ComputerTopicHandler : MenuBasedTopicHandler 
{
	public int state;
	public float nextState;
	public GameObject headerContainer;
	public GameObject promptContainer;
	public GameObject promptCursor;
	public AudioClip activateSound;
	public AudioClip deactivateSound;
	public AudioClip nextTopicSound;
	public AudioClip querySound;
	public float nextPromptToggle;
	
	public override void SetTopic(Topic topic, TopicActor actor, BaseCharacter initiator, int start_node = 0)
	{
		// Read before the base call so the animation can tell whether the handler was already set
		// up when this topic arrived.
		bool wasInit = _initialized;
		
		base.SetTopic(topic, actor, initiator, start_node);
		
		AnimateScreen(wasInit);
	}
	
	/// <summary>
	/// Resets the reveal sequence to step 0. A handler that is already up starts the next step at
	/// once, while a fresh one hides the header and waits 0.5 s for the screen-opening animation.
	/// </summary>
	public void AnimateScreen(bool was_initialized = true)
	{
		// Animate topic screen
		state = 0;
		if(was_initialized)
		{
			nextState = 0f;
		}
		else
		{	
			headerContainer.gameObject.SetActive(false);
			nextState = 0.5f;
			GetComponent<HUDAnimation>().Rewind();
			GetComponent<HUDAnimation>().Play("ShowComputerScreen");
		}
		promptContainer.SetActive(false);
	}

	// Overridden from MenuBasedTopicHandler

	// Activates computer screen
	public override void Activate()
	{
		Globals.GetInstance().PlayGlobalSound(activateSound, "computer_activation");
		base.Activate();
	}
	
	// Deactivates computer screen
	public override void Deactivate()
	{
		Globals.GetInstance().PlayGlobalSound(deactivateSound, "computer_activation");
		base.Deactivate();
	}

	public override void NextNode()
	{
		conversationText.text = string.Empty;
		topicTextContainer.gameObject.SetActive(false);

		_currentTopicNodeIndex++;

		// Choices are sampled after the index moves, so they reflect the topic as it stands at the
		// new position.
		bool couldShowChoices = GetChoices().Count > 0;
		// True whenever the topic has any nodes at all; running past the end of the array is
		// handled below.
		bool hasRemainingNodes = topicNodes.Length > 0;

		// A topic with no nodes and no choices has nothing to show, so it transitions at once.
		if(!hasRemainingNodes && !couldShowChoices)
		{
			TransitionTopic();
		}

		if(hasRemainingNodes)
		{
			// Past the last node, the handler stays on screen if there are choices to pick from
			// and transitions otherwise.
			if(_currentTopicNodeIndex >= topicNodes.Length)
			{
				if(!couldShowChoices)
				{
					TransitionTopic();
				}

				return;
			}

			BaseTopicNode node = topicNodes[_currentTopicNodeIndex];
			
			node.Activate(this);
			
			// Nodes that complete during Activate are skipped straight past; the first one that
			// stays open restarts the reveal animation.
			if(node.IsComplete())
			{
				NextNode();
			}
			else
			{
				AnimateScreen(true);
			}		
		}
	}
	
	// Enables the choice UI.
	public override void ShowChoices()
	{
		base.ShowChoices();

		if(choiceList.gameObject.activeSelf)
		{
			(choiceList.gameObject.transform as RectTransform).anchoredPosition = 
				conversationText.rectTransform.anchoredPosition - new Vector2(0f, 24f + conversationText.preferredHeight );
		}
	}
	
	// Displays topic text.
	public override void ShowText(string text, AudioClip clip)
	{
		base.ShowText(text, clip);
		topicTextContainer.gameObject.SetActive(false);
	}
	
	// Handles prompt blinking and the screen animation steps.
	public override bool Think()
	{
		nextPromptToggle -= RealTime.deltaTime;
		if(nextPromptToggle <= 0f)
		{
			// Adding 0.5 rather than resetting keeps the blink cadence steady when a frame
			// overshoots the deadline.
			nextPromptToggle += 0.5f;
			promptCursor.SetActive(!promptCursor.activeSelf);
		}
		
		if(base.Think())
		{
			// The timer counts down only while positive, so a zero delay fires the next step on
			// this same frame.
			if(nextState > 0f)
			{
				nextState -= RealTime.deltaTime;
			}
			
			if(nextState <= 0f)
			{
				if(state == 0)
				{
					// Step timeline for a fresh screen with choices: 0.5 s then the header
					// appears, 0.4 s then the text, 0.4 s then the choices and prompt, about 1.3 s
					// in all.
					Globals.GetInstance().PlayGlobalSound(nextTopicSound, "computer_animation");
					headerContainer.gameObject.SetActive(true);
					state = 1;
					nextState = 0.4f;
				}
				else if(state == 1)
				{
					Globals.GetInstance().PlayGlobalSound(nextTopicSound, "computer_animation");
					state = 2;
					topicTextContainer.gameObject.SetActive(true);
					
					// Wait before the next step only if this topic has choices
					if(GetChoices().Count > 0)
					{
						nextState = 0.4f;
					}
					else
					{
						nextState = 0f;
					}
				}
				else if(state == 2)
				{
					Globals.GetInstance().PlayGlobalSound(querySound, "computer_animation");
					// Resume if the last node is complete & has choices
					if(_currentTopicNodeIndex >= (topicNodes.Length - 1) && GetChoices().Count > 0)
					{
						ShowChoices();
					}

					promptContainer.SetActive(true);
					// State -1 matches no branch, so the sequence stops here and IsReadyForInput
					// starts returning true.
					state = -1;
				}
			}
			
			return true;
		}
		
		return false;
	}
	
	// Overridden from TopicHandler
	public override bool IsReadyForInput()
	{
		// Ready for input
		return state == -1;
	}
	
	// Overriden from TopicHandler
	// Returns whether the current node should be auto advanced
	public override bool ShouldSkipNode()
	{
		// Do not skip if the topic node has sibling choices
		if(GetChoices().Count > 0 && this._currentTopicNodeIndex >= (topicNodes.Length-1))
		{
			return false;
		}
		
		return base.ShouldSkipNode();
	}
}

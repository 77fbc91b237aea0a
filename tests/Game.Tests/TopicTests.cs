/*
 * Exercises the topic handlers: a topic is a game object whose node components play in turn for an
 * actor, and a TopicTransition moves on to a destination topic. When a conversation finishes, the
 * handler goes inactive, clears its actor and raises onConversationEnd once. The plain
 * TopicHandler advances on each line's sound length. MenuBasedTopicHandler instead waits for
 * Return between lines, then lists the topic's choices that are valid for the initiator, using a
 * UI hierarchy built by MakeMenuHandler.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TopicTests : GameTest
{
	[Fact]
	public void HandlerSaysEachLineForItsSoundThenTransitionsAndEnds()
	{
		NonCharacterNPC actor = MakeActor("Bob");
		TopicHandler handler = new GameObject("Barks").AddComponent<TopicHandler>();
		Topic first = MakeTopic("First");
		AddLine(first, "Long line.", 0.5f);
		AddLine(first, "Short line.", 0f);
		Topic second = MakeTopic("Second");
		AddFlag(second, "second_played");
		first.gameObject.AddComponent<TopicTransition>().topicDestinations.Add(second);
		// The second topic's transition has no destinations, and the test expects the conversation
		// to end after it.
		second.gameObject.AddComponent<TopicTransition>();
		int ended = 0;
		handler.onConversationEnd = () => ended++;

		handler.SetTopic(first, actor, null);
		Assert.True(handler.IsActive());
		Assert.Same(actor, handler.GetActor());
		// After 20 frames the half-second first line is still playing, so the handler stays on
		// node 0.
		EngineHost.RunFrames(20);
		Assert.Equal(0, handler.GetNodeIndex());
		Assert.False(Globals.GetInstance().HasKey("second_played"));

		// The half-second line is over, then the short one; the transition plays the second topic.
		EngineHost.RunFrames(20);
		Assert.True(Globals.GetInstance().HasKey("second_played"));
		Assert.False(handler.IsActive());
		Assert.Null(handler.GetActor());
		Assert.Equal(1, ended);
	}

	[Fact]
	public void QueuedTopicPlaysOnceTheCurrentOneEnds()
	{
		TopicHandler handler = new GameObject("Sequences").AddComponent<TopicHandler>();
		Topic first = MakeTopic("First");
		AddLine(first, "Wait.", 0f);
		Topic second = MakeTopic("Second");
		AddFlag(second, "second_played");

		handler.QueueOrPlayTopic(first, null, null);
		// The handler is still busy with the first topic here, so the second is held until that
		// one ends rather than played at once.
		handler.QueueOrPlayTopic(second, null, null);
		Assert.False(Globals.GetInstance().HasKey("second_played"));
		EngineHost.RunFrames(3);
		Assert.True(Globals.GetInstance().HasKey("second_played"));
		Assert.False(handler.IsActive());
	}

	[Fact]
	public void HandlerStartsAtTheGivenNodeAndEndsWhenTheActorIsKnockedOut()
	{
		GameObject guard_object = new GameObject("Guard");
		// The guard's object is never activated, so the NPC's Awake and Start never run; the
		// handler only reads its currentHP.
		guard_object.SetActive(false);
		NPC guard = guard_object.AddComponent<NPC>();
		guard.currentHP = 10;
		TopicHandler handler = new GameObject("Conversation").AddComponent<TopicHandler>();
		Topic topic = MakeTopic("Resumed");
		AddFlag(topic, "first_node_played");
		topic.gameObject.AddComponent<BaseTopicNode>();
		int ended = 0;
		handler.onConversationEnd = () => ended++;

		// The last argument starts at node 1, skipping the flag node at 0; the BaseTopicNode there
		// keeps the handler active.
		handler.SetTopic(topic, guard, null, 1);
		EngineHost.RunFrames(5);
		Assert.False(Globals.GetInstance().HasKey("first_node_played"));
		Assert.True(handler.IsActive());

		// Zero HP counts as knocked out, and one frame is enough for the handler to notice and
		// end.
		guard.currentHP = 0;
		EngineHost.RunFrame();
		Assert.False(handler.IsActive());
		Assert.Equal(1, ended);
	}

	[Fact]
	public void MenuHandlerWaitsForAcceptThenOffersTheValidChoices()
	{
		NonCharacterNPC actor = MakeActor("Bob");
		MenuBasedTopicHandler handler = MakeMenuHandler();
		Topic greeting = MakeTopic("Greeting");
		AddLine(greeting, "Hello.", 0f);
		AddLine(greeting, "Need anything?", 0f);
		Topic fine = MakeTopic("Fine");
		AddFlag(fine, "said_fine");
		AddLine(fine, "Good.", 0f);
		TopicChoice pick_fine = AddChoice(greeting, "Fine.", fine);
		FlaggedTopicChoice secret = greeting.gameObject.AddComponent<FlaggedTopicChoice>();
		secret.choiceText = "The secret.";
		secret.globalFlag = true;
		// knows_secret is never set, so this choice must be left out of the list.
		secret.requiredFlag = "knows_secret";
		TopicChoice bye = AddChoice(greeting, "Bye.", null);
		// After Fine's line, its transition returns to the greeting, which lets the test reach the
		// Bye choice.
		fine.gameObject.AddComponent<TopicTransition>().topicDestinations.Add(greeting);
		int ended = 0;
		handler.onConversationEnd = () => ended++;

		handler.SetTopic(greeting, actor, null);
		EngineHost.RunFrames(10);
		Assert.Equal("Bob", handler.speakerName.text);
		Assert.Equal("Hello.", handler.conversationText.text);
		Assert.True(handler.topicTextContainer.activeSelf);
		Press(KeyCode.Return, 2);
		Assert.Equal("Need anything?", handler.conversationText.text);
		Assert.False(handler.choiceList.gameObject.activeSelf);

		Press(KeyCode.Return, 2);
		// The last line stays above the choices that are valid for the initiator.
		Assert.Equal("Need anything?", handler.conversationText.text);
		Assert.True(handler.choiceList.gameObject.activeSelf);
		Assert.NotNull(handler.choiceList.GetListItemForItem(pick_fine));
		Assert.Null(handler.choiceList.GetListItemForItem(secret));
		Assert.Equal("Bye.", ((TopicChoiceListItem)handler.choiceList.GetListItemForItem(bye)).label.text);

		Click(handler.choiceList.GetListItemForItem(pick_fine));
		Assert.True(Globals.GetInstance().HasKey("said_fine"));
		Assert.Same(actor, handler.GetActor());
		Assert.Equal("Good.", handler.conversationText.text);
		Assert.False(handler.choiceList.gameObject.activeSelf);
		// Back to the greeting through the transition, where the choice with no topic ends it.
		Press(KeyCode.Return, 2);
		EngineHost.RunFrames(2);
		Assert.Equal("Hello.", handler.conversationText.text);
		Press(KeyCode.Return, 2);
		Press(KeyCode.Return, 2);
		Click(handler.choiceList.GetListItemForItem(bye));
		Assert.False(handler.IsActive());
		Assert.Equal(1, ended);
		Assert.False(handler.topicTextContainer.activeSelf);
		Assert.Equal(string.Empty, handler.speakerName.text);
		// Every cursor unlock taken while the choice list was open is expected to be released by
		// the end.
		Assert.Equal(0, Globals.GetInstance().cursorUnlocks);
	}

	private MenuBasedTopicHandler MakeMenuHandler()
	{
		GameObject root = new GameObject("Conversation");
		// The root stays inactive while its references are wired, so the components' Awake runs
		// only after all of them are assigned.
		root.SetActive(false);
		MenuBasedTopicHandler handler = root.AddComponent<MenuBasedTopicHandler>();
		handler.topicTextContainer = MakeChild(root, "Text Container");
		handler.conversationText = MakeChild(handler.topicTextContainer, "Text").AddComponent<Text>();
		handler.speakerName = MakeChild(root, "Speaker").AddComponent<Text>();
		GameObject list_object = MakeChild(root, "Choices");
		handler.choiceList = list_object.AddComponent<BaseList<TopicChoice>>();
		GameObject template = MakeChild(list_object, "Choice");
		TopicChoiceListItem item = template.AddComponent<TopicChoiceListItem>();
		item.label = MakeChild(template, "Label").AddComponent<Text>();
		item.border = MakeChild(template, "Border");
		item.border.AddComponent<Image>();
		// The list's entries are made from this template, with its label text and bordered image.
		handler.choiceList.itemTemplate = template;
		root.SetActive(true);
		return handler;
	}
}

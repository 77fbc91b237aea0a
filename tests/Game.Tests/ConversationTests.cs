/*
 * Tests that drive the conversation, barker, computer, scripted-sequence, trading and quest
 * systems through the same calls the game makes, then advance the engine frame by frame with
 * EngineHost and check handler text, actors, camera parenting, menus and the global flag keys.
 * Frame counts are set to outlast the waits in the handlers, such as camera turns, line lengths
 * and banners, so a smaller count can fail a check that looks unrelated. The Globals and
 * QuestManager singletons hold the keys and quests the tests add, and the level is restarted by
 * StartLevel at the start of each test. The private helpers at the end build NPCs, quests and text
 * assets, and read or click the choice rows on screen.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>
/// The topic jobs through their own entry points, in a level started as the example starts it:
/// the Level prefab's conversation, computer and scripted-sequence handlers play the topics.
/// </summary>
public class ConversationTests : GameTest
{
	[Fact]
	public void TalkingToAnNpcPlaysItsTopicWithTheCameraOnIt()
	{
		Player player = StartLevel();
		// The clerk stands three units out along z, so the camera has a clear point to turn
		// toward.
		NPC clerk = MakeNPC("Clerk", new Vector3(0f, 1f, 3f));
		Topic greeting = MakeTopic("Greeting");
		AddLine(greeting, "Welcome.");
		Topic about = MakeTopic("About");
		AddFlag(about, "asked_clerk");
		AddLine(about, "I sell things.");
		// The second choice has a null destination, so picking it would end the conversation
		// instead of playing a topic.
		AddChoice(greeting, "Who are you?", about);
		AddChoice(greeting, "Bye.", null);
		clerk.GetComponent<NPCInteractor>().topic = greeting;
		ConversationTopicHandler handler = Globals.GetInstance().GetDungeon().conversationTopicHandler;
		Transform camera = Globals.GetInstance().GetMainCamera().transform;
		// The parent is saved before the conversation because the handler reparents the camera to
		// itself, and the end of the test checks that it is put back.
		Transform camera_parent = camera.parent;

		clerk.GetComponent<NPCInteractor>().OnInteract(player);
		EngineHost.RunFrame();
		Assert.True(handler.IsActive());
		Assert.Same(clerk, handler.GetActor());
		Assert.Equal("Clerk", handler.speakerName.text);
		Assert.Equal("Welcome.", handler.conversationText.text);
		Assert.Same(handler.transform, camera.parent);
		// The camera turns to the clerk's eyes over two seconds.
		EngineHost.RunFrames(130);
		Vector3 to_clerk = (clerk.eyes.transform.position - camera.position).normalized;
		// A dot product above 0.99 between unit vectors means the camera faces within about 8
		// degrees of the eyes, since the arccosine of 0.99 is about 8.1 degrees.
		Assert.True(Vector3.Dot(camera.forward, to_clerk) > 0.99f);

		// Advancing past the greeting line brings up its two choices.
		Press(KeyCode.Return, 2);
		Click(handler.choiceList, "Who are you?");
		// No frame runs between the click and this check, so the click plays the About topic and
		// sets its flag at once.
		Assert.True(Globals.GetInstance().HasKey("asked_clerk"));
		Assert.Equal("I sell things.", handler.conversationText.text);

		// The topic has no transition: the conversation ends once the camera has zoomed back.
		Press(KeyCode.Return, 2);
		// The speaker name clears at once, but the handler stays active until the 70 frames of
		// zooming back have run.
		Assert.Equal(string.Empty, handler.speakerName.text);
		EngineHost.RunFrames(70);
		Assert.False(handler.IsActive());
		Assert.Same(camera_parent, camera.parent);
	}

	[Fact]
	public void InteractorsPickTheCombatTopicOrTheirActor()
	{
		Player player = StartLevel();
		NPC guard = MakeNPC("Guard", new Vector3(0f, 1f, 3f));
		NPCInteractor interactor = guard.GetComponent<NPCInteractor>();
		interactor.topic = MakeTopic("Chat");
		AddLine(interactor.topic, "Nice day.");
		ConversationTopicHandler handler = Globals.GetInstance().GetDungeon().conversationTopicHandler;

		// While the player targets enemies only the combat topic is played.
		player.targetingEnemies = 1;
		// With no combat topic set, interacting while enemies are targeted starts nothing, and the
		// regular Chat topic is not used in its place.
		interactor.OnInteract(player);
		Assert.False(handler.IsActive());
		interactor.combatTopic = MakeTopic("Threat");
		AddLine(interactor.combatTopic, "Not now!");
		interactor.OnInteract(player);
		EngineHost.RunFrame();
		Assert.Equal("Not now!", handler.conversationText.text);
		Assert.Same(guard, handler.GetActor());
		// Passing a null topic ends the conversation; the same 70 frames as in the first test let
		// the camera return.
		handler.SetTopic(null);
		EngineHost.RunFrames(70);
		Assert.False(handler.IsActive());

		// A ConversationInteractor plays its topic with the actor it names.
		player.targetingEnemies = 0;
		NonCharacterNPC sign = new GameObject("Sign").AddComponent<NonCharacterNPC>();
		sign.characterName = "Talking Sign";
		GameObject post = new GameObject("Post");
		// The post is kept inactive while its fields are set, so the interactor's start-up code
		// sees the actor and topic once the object is activated.
		post.SetActive(false);
		ConversationInteractor post_interactor = post.AddComponent<ConversationInteractor>();
		post_interactor.actor = sign.gameObject;
		post_interactor.topic = MakeTopic("Sign Text");
		AddLine(post_interactor.topic, "Keep out.");
		post.SetActive(true);
		EngineHost.RunFrame();
		// The interact text joins the verb and the actor's characterName with a newline.
		Assert.Equal("Talk to\nTalking Sign", post_interactor.GetInteractText(player));
		post_interactor.OnInteract(player);
		EngineHost.RunFrame();
		Assert.Same(sign, handler.GetActor());
		Assert.Equal("Talking Sign", handler.speakerName.text);
		Assert.Equal("Keep out.", handler.conversationText.text);
	}

	[Fact]
	public void BarkerBarksEveryIntervalUntilAConversationCutsIn()
	{
		Player player = StartLevel();
		NPC vendor = MakeNPC("Vendor", new Vector3(0f, 1f, 3f), npc =>
		{
			NPCBarker barker = npc.gameObject.AddComponent<NPCBarker>();
			barker.barkMode = NPCBarker.BarkMode.Interval;
			// A one-second interval with a 0.25-second line leaves a silent gap between barks that
			// the checks below can see.
			barker.interval = 1f;
			barker.topic = MakeTopic("Bark");
			AddLine(barker.topic, "Fresh fish!", 0.25f);
		});
		NPCBarker vendor_barker = vendor.GetComponent<NPCBarker>();
		UnityEngine.UI.Text captions = Globals.GetInstance().captions.captionsDisplay;

		EngineHost.RunFrame();
		Assert.True(vendor_barker.IsActive());
		Assert.Equal("Fresh fish!", captions.text);
		// The line lasts as long as its sound; the next bark comes an interval after this one.
		EngineHost.RunFrames(30);
		Assert.False(vendor_barker.IsActive());
		// Captions are cleared by hand so that the next checks only see text from a new bark.
		captions.text = string.Empty;
		// The empty check at 50 frames and the new bark at 70 frames after the first one bracket
		// the one-second interval.
		EngineHost.RunFrames(20);
		Assert.Equal(string.Empty, captions.text);
		EngineHost.RunFrames(20);
		Assert.True(vendor_barker.IsActive());
		Assert.Equal("Fresh fish!", captions.text);

		// Talking to the vendor stops the bark, and none comes while the conversation goes on.
		Topic chat = MakeTopic("Chat");
		AddLine(chat, "What do you want?");
		// No frame runs here, so starting a topic on the NPC stops its barker at once.
		vendor.StartTopic(chat, player);
		Assert.False(vendor_barker.IsActive());
		captions.text = string.Empty;
		// Ninety frames is longer than the interval, so a bark would have shown if the
		// conversation did not hold it back.
		EngineHost.RunFrames(90);
		Assert.False(vendor_barker.IsActive());
		Assert.Equal(string.Empty, captions.text);
	}

	[Fact]
	public void BarkerFallsSilentWhenItsNPCEntersCombat()
	{
		StartLevel();
		NPC vendor = MakeNPC("Vendor", new Vector3(0f, 1f, 3f), npc =>
		{
			NPCBarker barker = npc.gameObject.AddComponent<NPCBarker>();
			barker.topic = MakeTopic("Bark");
			// The five-second line is still playing when combat starts, so the barker going silent
			// comes from combat and not from the line ending.
			AddLine(barker.topic, "Fresh fish!", 5f);
		});
		NPCBarker vendor_barker = vendor.GetComponent<NPCBarker>();
		EngineHost.RunFrame();
		Assert.True(vendor_barker.IsActive());

		vendor.SetInCombat(true);
		EngineHost.RunFrame();
		Assert.False(vendor_barker.IsActive());
	}

	[Fact]
	public void ComputerShowsTheProceduralPagesOfItsTextAssets()
	{
		Player player = StartLevel();
		// The assets are numbered 0, 1 and 3: with log_2 missing, log_3 comes after the gap and
		// gets no page. The second text has a 70-character line so that it wraps.
		List<TextAsset> logs = WriteTextAssets(
			"log_0", "Day One\nThe cooler hums.",
			"log_1", "Day Two\n" + new string('x', 70),
			"log_3", "Day Four\nNever shown.");
		GameObject terminal = new GameObject("Terminal");
		terminal.SetActive(false);
		Computer computer = terminal.AddComponent<Computer>();
		ProceduralTextTopic topic = new GameObject("Logs").AddComponent<ProceduralTextTopic>();
		topic.transform.parent = terminal.transform;
		topic.textAssets = logs;
		computer.topic = topic;
		// The terminal is activated only after its topic is assigned, for the same reason as the
		// sign post above.
		terminal.SetActive(true);
		EngineHost.RunFrame();
		ComputerTopicHandler handler = Globals.GetInstance().GetDungeon().computerTopicHandler;

		computer.OnInteract(player);
		Assert.True(handler.IsActive());
		// Ninety frames let the handler finish opening before its choices are read.
		EngineHost.RunFrames(90);
		// A page per numbered asset up to the first gap in the numbering, and Quit.
		Assert.Equal(new[] { "Day One", "Day Two", "Quit" }, ChoiceTexts(handler.choiceList));

		Click(handler.choiceList, "Day Two");
		EngineHost.RunFrames(60);
		// Long lines wrap at LINE_LENGTH characters.
		Assert.Equal(new string('x', 60) + "\n" + new string('x', 10) + "\n", handler.conversationText.text);
		// A page offers only Back, which returns to the list of pages.
		Assert.Equal(new[] { "Back" }, ChoiceTexts(handler.choiceList));
		Click(handler.choiceList, "Back");
		EngineHost.RunFrames(60);
		Click(handler.choiceList, "Quit");
		Assert.False(handler.IsActive());

		// A computer with no topic, in a level with no computer topics, stays broken.
		GameObject broken = new GameObject("Broken Terminal");
		Computer broken_computer = broken.AddComponent<Computer>();
		EngineHost.RunFrame();
		// A computer with no topic is labelled Broken Computer.
		Assert.Equal("Use\nBroken Computer", broken_computer.GetInteractText(player));
		broken_computer.OnInteract(player);
		Assert.False(handler.IsActive());
	}

	[Fact]
	public void ScriptedSequencesPlayAtLevelStartAndOncePerTriggerKey()
	{
		// Globals is created and the level is loaded by hand instead of with StartLevel, so the
		// level-start handler can be added after one frame, before the level has started.
		Globals.GetInstance();
		Application.LoadLevel("Test Level");
		EngineHost.RunFrame();
		Topic intro = MakeTopic("Intro");
		AddFlag(intro, "intro_started");
		AddLine(intro, "Hidden text.");
		Topic outro = MakeTopic("Outro");
		AddFlag(outro, "intro_done");
		intro.gameObject.AddComponent<TopicTransition>().topicDestinations.Add(outro);
		GameObject starter = new GameObject("Level Start");
		starter.AddComponent<LevelStartTopicHandler>();
		intro.transform.parent = starter.transform;
		Dungeon dungeon = Globals.GetInstance().GetDungeon();

		// The loop stops after at most 20 frames, so the test fails instead of hanging if the
		// intro never plays.
		for(int i = 0; i < 20 && !Globals.GetInstance().HasKey("intro_started"); i++)
		{
			EngineHost.RunFrame();
		}
		Assert.True(dungeon.IsLevelStarted());
		Assert.True(Globals.GetInstance().HasKey("intro_started"));
		// The HUD stays hidden while a scripted sequence runs.
		Assert.False(dungeon.hud.gameObject.activeSelf);
		// The line without text is over on the next frame, then the transition plays the outro.
		EngineHost.RunFrames(2);
		Assert.True(Globals.GetInstance().HasKey("intro_done"));
		Assert.False(dungeon.scriptedSequenceTopicHandler.IsActive());
		Assert.True(dungeon.hud.gameObject.activeSelf);

		// The trigger plays its sequence when the player stands in it, then switches off for good.
		EngineHost.RunFrames(5);
		Player player = Globals.GetInstance().GetPlayer();
		GameObject trigger = new GameObject("Trigger");
		// A 4 by 4 by 4 trigger box centred on the player puts the player inside it on the next
		// frame.
		trigger.transform.position = player.transform.position;
		BoxCollider box = trigger.AddComponent<BoxCollider>();
		box.isTrigger = true;
		box.size = new Vector3(4f, 4f, 4f);
		ScriptedSequenceTrigger sequence_trigger = trigger.AddComponent<ScriptedSequenceTrigger>();
		sequence_trigger.triggeredKey = "saw_sign";
		sequence_trigger.topic = MakeTopic("Sign");
		AddFlag(sequence_trigger.topic, "sign_played");
		EngineHost.RunFrame();
		Assert.True(Globals.GetInstance().HasKey("sign_played"));
		Assert.True(Globals.GetInstance().HasKey("saw_sign"));
		// The flag is removed so that the next check can tell whether the sequence plays a second
		// time. The triggered key saw_sign, plus the trigger switching itself off, keep it from
		// playing again.
		Globals.GetInstance().RemoveKey("sign_played");
		EngineHost.RunFrames(3);
		Assert.False(Globals.GetInstance().HasKey("sign_played"));
		Assert.False(trigger.activeSelf);
	}

	[Fact]
	public void ScriptedSequenceWaitsForTheConversationItStarts()
	{
		Player player = StartLevel();
		NonCharacterNPC boss = MakeActor("Boss");
		Topic talk = MakeTopic("Talk");
		AddLine(talk, "Listen.");
		Topic sequence = MakeTopic("Sequence");
		ConversationNode conversation = sequence.gameObject.AddComponent<ConversationNode>();
		conversation.topic = talk;
		conversation.actor = boss;
		AddFlag(sequence, "talked");
		ScriptedSequenceInteractor lever = new GameObject("Lever").AddComponent<ScriptedSequenceInteractor>();
		lever.topic = sequence;
		Dungeon dungeon = Globals.GetInstance().GetDungeon();

		lever.OnInteract(player);
		// Ten frames let the sequence reach its conversation node and show the first line.
		EngineHost.RunFrames(10);
		Assert.True(dungeon.scriptedSequenceTopicHandler.IsActive());
		Assert.False(dungeon.hud.gameObject.activeSelf);
		Assert.Equal("Listen.", dungeon.conversationTopicHandler.conversationText.text);
		Assert.Same(boss, dungeon.conversationTopicHandler.GetActor());
		// The flag node comes after the conversation node and is not reached yet, which shows that
		// the sequence waits for the conversation.
		Assert.False(Globals.GetInstance().HasKey("talked"));

		// Advancing past the only line ends the conversation. Once the 70 frames of camera return
		// have run, the sequence goes on, sets its flag, ends and shows the HUD again.
		Press(KeyCode.Return, 2);
		EngineHost.RunFrames(70);
		Assert.False(dungeon.conversationTopicHandler.IsActive());
		Assert.True(Globals.GetInstance().HasKey("talked"));
		Assert.False(dungeon.scriptedSequenceTopicHandler.IsActive());
		Assert.True(dungeon.hud.gameObject.activeSelf);
	}

	[Fact]
	public void TradingHandsOverTheMatchingItemAndOpensTheNpcsContainer()
	{
		Player player = StartLevel();
		NPC trader = MakeNPC("Trader", new Vector3(0f, 1f, 3f));
		BaseItem lockpick = MakeItem("Bent Pick", "lockpick");
		BaseItem sandwich = MakeItem("Sandwich", "food");
		player.GetInventory().AddItem(lockpick);
		player.GetInventory().AddItem(sandwich);
		trader.GetInventory().AddItem(MakeItem("Wrench", "tool"));
		// The Dollar prefab is kept so that the player's stack can be found with GetItemByPrefab
		// after the payment.
		BaseItem dollar = BaseItem.GetItem("Dollar");

		Topic offer = MakeTopic("Offer");
		AddLine(offer, "Got a lockpick?");
		Topic thanks = MakeTopic("Thanks");
		ItemNode payment = thanks.gameObject.AddComponent<ItemNode>();
		payment.item = dollar;
		payment.count = 3;
		AddLine(thanks, "Have a look at my wares.");
		Topic no_deal = MakeTopic("No Deal");
		AddLine(no_deal, "Too bad.");
		Topic bye = MakeTopic("Bye");
		AddFlag(bye, "traded");
		// Only items tagged lockpick are accepted: the pick matches and the food-tagged sandwich
		// does not. A match plays the thanks topic and a refusal plays no_deal.
		ItemSelectTransition hand_over = offer.gameObject.AddComponent<ItemSelectTransition>();
		hand_over.requiredItemTags = "lockpick";
		hand_over.tradeTopic = thanks;
		hand_over.noTradeTopic = no_deal;
		ContainerTransition wares = thanks.gameObject.AddComponent<ContainerTransition>();
		wares.container = trader.GetInventory();
		wares.tradeTopic = bye;
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		ConversationTopicHandler handler = Globals.GetInstance().GetDungeon().conversationTopicHandler;

		trader.StartTopic(offer, player);
		EngineHost.RunFrame();
		// Advancing past the offer line opens the item-select menu instead of a list of choices.
		Press(KeyCode.Return, 2);
		Assert.Same(menu.itemSelect, menu.GetCurrentMenu());
		// The sandwich is refused; the pick is taken and paid for.
		menu.itemSelect.OnItemClicked(ListItemFor(menu.itemSelect.playerList, "Sandwich"), PointerEventData.InputButton.Left);
		// A refused item opens a popup. Closing it leaves item select open, so the player can pick
		// again.
		Assert.True(Globals.GetInstance().popup.IsActive());
		Globals.GetInstance().popup.ClosePopup();
		Assert.Same(menu.itemSelect, menu.GetCurrentMenu());
		menu.itemSelect.OnItemClicked(ListItemFor(menu.itemSelect.playerList, "Bent Pick"), PointerEventData.InputButton.Left);
		EngineHost.RunFrames(2);
		Assert.Null(FindItem(player.GetInventory(), "Bent Pick"));
		Assert.NotNull(FindItem(player.GetInventory(), "Sandwich"));
		// The ItemNode on the thanks topic has a count of 3, so the player's dollar stack shows
		// three.
		Assert.Equal(3, player.GetInventory().GetItemByPrefab(dollar).GetCount());
		Assert.Equal("Have a look at my wares.", handler.conversationText.text);

		// After the line, the trader's container opens; closing it moves on to the last topic.
		Press(KeyCode.Return, 2);
		Assert.Same(menu.lootMenu, menu.GetCurrentMenu());
		Assert.Same(trader.GetInventory(), menu.lootMenu.containerList.GetContainer());
		// Closing the loot menu lets the ContainerTransition move on to the bye topic, which sets
		// the traded flag.
		menu.Deactivate();
		EngineHost.RunFrames(2);
		Assert.True(Globals.GetInstance().HasKey("traded"));
	}

	[Fact]
	public void TopicNodesStartAdvanceAndCompleteAQuest()
	{
		Player player = StartLevel();
		Quest quest = MakeQuest();
		QuestStep find = quest.GetQuestStepByName("Find");
		QuestStep return_step = quest.GetQuestStepByName("Return");
		QuestStep paid = quest.GetQuestStepByName("Paid");
		NonCharacterNPC boss = MakeActor("Boss");
		Topic ask = MakeTopic("Ask");
		ask.gameObject.AddComponent<QuestStartNode>().quest = quest;
		AddLine(ask, "Find my box.");
		Topic done = MakeTopic("Done");
		QuestSetStepNode set_step = done.gameObject.AddComponent<QuestSetStepNode>();
		set_step.quest = quest;
		set_step.step = paid;
		done.gameObject.AddComponent<QuestCompleteNode>().quest = quest;
		AddLine(done, "Thanks!");
		QuestStepTopicChoice hand_in = ask.gameObject.AddComponent<QuestStepTopicChoice>();
		hand_in.choiceText = "Here it is.";
		hand_in.choiceTopic = done;
		hand_in.quest = quest;
		hand_in.step = return_step;
		AddChoice(ask, "Bye.", null);
		ConversationTopicHandler handler = Globals.GetInstance().GetDungeon().conversationTopicHandler;
		// The quest state is fetched once. The checks below read the same object, so it must show
		// later step changes.
		QuestManager.QuestState state = QuestManager.GetInstance().GetQuestState(quest);

		boss.StartTopic(ask, player);
		EngineHost.RunFrame();
		// The QuestStartNode runs when Ask plays, which puts the quest in progress at its first
		// step, Find.
		Assert.Equal(QuestManager.QuestState.QuestCompletionState.InProgress, state.GetQuestCompletionState());
		Assert.Same(find, state.GetCurrentStep());
		Press(KeyCode.Return, 2);
		// The hand-in choice is hidden while the current step is still Find, so only Bye shows.
		Assert.Equal(new[] { "Bye." }, ChoiceTexts(handler.choiceList));
		Click(handler.choiceList, "Bye.");
		EngineHost.RunFrames(70);

		// The step's flag condition moves the quest on to the next step.
		Globals.GetInstance().AddKey("found_box");
		Assert.Same(return_step, state.GetCurrentStep());

		boss.StartTopic(ask, player);
		EngineHost.RunFrame();
		Press(KeyCode.Return, 2);
		// ChoiceTexts sorts ordinally, so Bye. comes before Here it is. whatever order the rows
		// are in.
		Assert.Equal(new[] { "Bye.", "Here it is." }, ChoiceTexts(handler.choiceList));
		Click(handler.choiceList, "Here it is.");
		// Done holds the step node before the complete node, so the quest is set to Paid and then
		// marked Completed.
		Assert.Same(paid, state.GetCurrentStep());
		Assert.Equal(QuestManager.QuestState.QuestCompletionState.Completed, state.GetQuestCompletionState());
		Assert.Equal("Thanks!", handler.conversationText.text);
	}

	[Fact]
	public void QuestNewsShowsInTheJournalTrackerAndRequestMenu()
	{
		Player player = StartLevel();
		Quest quest = MakeQuest();
		HUD hud = Globals.GetInstance().GetDungeon().hud;

		QuestManager.GetInstance().StartQuest(quest);
		// Starting the quest shows the New Request banner without waiting for a frame.
		Assert.True(hud.journalUpdate.gameObject.activeSelf);
		Assert.Equal("New Request", hud.journalUpdate.heading.text);
		Assert.Equal("Fetch the Box", hud.journalUpdate.text.text);

		// Once the banner has played, the tracker lists the step's conditions, then hides.
		for(int i = 0; i < 60 && !hud.questTracker.gameObject.activeSelf; i++)
		{
			EngineHost.RunFrame();
		}
		Assert.True(hud.questTracker.gameObject.activeSelf);
		Assert.Equal("Fetch the Box", hud.questTracker.questNameLabel.text);
		Assert.Contains(hud.questTracker.GetComponentsInChildren<HUDQuestCondition>(), row => row.conditionText.text == "Box found");
		// After 240 more frames the tracker has hidden again and the queue of journal news has
		// been emptied.
		EngineHost.RunFrames(240);
		Assert.False(hud.questTracker.gameObject.activeSelf);
		Assert.Empty(QuestManager.GetInstance().journalUpdateEntries);

		// F3 opens the request menu with the quest; pointing at it shows its step.
		EngineHost.SetKey(KeyCode.F3, true);
		EngineHost.RunFrame();
		EngineHost.SetKey(KeyCode.F3, false);
		IngameMenu menu = Globals.GetInstance().GetDungeon().ingameMenu;
		Assert.Same(menu.requestMenu, menu.GetCurrentMenu());
		BaseListItem<Quest> row_item = menu.requestMenu.requestList.GetListItemForItem(quest);
		Assert.NotNull(row_item);
		menu.requestMenu.OnItemHover(row_item, true);
		Assert.Equal("Fetch the Box", menu.requestMenu.itemName.text);
		Assert.Equal("Find the box", menu.requestMenu.itemDescription.text);
	}

	/// <summary>
	/// News of a quest that went with the level it was queued on makes way for the news that
	/// follows: a request started on the next level shows its banner.
	/// </summary>
	[Fact]
	public void JournalNewsOfAQuestLeftBehindMakesWayForNewNews()
	{
		StartLevel();
		QuestManager.GetInstance().StartQuest(MakeQuest());
		// The flag moves this quest on to its Return step, which queues more news on this level.
		Globals.GetInstance().AddKey("found_box");

		StartLevel("Home");
		// The news queued on the first level is dropped when the level changes.
		Assert.Empty(QuestManager.GetInstance().journalUpdateEntries);
		// A second MakeQuest builds a new quest object with the same name and registers it as
		// well.
		QuestManager.GetInstance().StartQuest(MakeQuest());
		HUD hud = Globals.GetInstance().GetDungeon().hud;
		Assert.True(hud.journalUpdate.gameObject.activeSelf);
		Assert.Equal("New Request", hud.journalUpdate.heading.text);
	}

	/// <summary>
	/// An NPC of the player's race and faction with eyes, health, an inventory and an
	/// NPCInteractor; setup runs before it wakes.
	/// </summary>
	private NPC MakeNPC(string name, Vector3 position, System.Action<NPC> setup = null)
	{
		NPC npc = MakeHuman<NPC>(name, position, delegate(NPC character)
		{
			// The NPC is turned 180 degrees about Y, so it faces toward negative z.
			character.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
			character.eyes = MakeChild(character.gameObject, "Eyes");
			// The eyes sit 0.7 units above the NPC's origin, and the conversation camera turns
			// toward them.
			character.eyes.transform.localPosition = new Vector3(0f, 0.7f, 0f);
			character.gameObject.AddComponent<NPCInteractor>();
			if(setup != null)
			{
				setup(character);
			}
		});
		// One frame lets the new NPC run its start-up code before it is returned.
		EngineHost.RunFrame();
		return npc;
	}

	private BaseItem FindItem(Container container, string name)
	{
		foreach(BaseItem item in container.GetItems())
		{
			if(item.GetItemName() == name)
			{
				return item;
			}
		}
		// Items are matched by name and the first match wins; null means the container holds no
		// such item.
		return null;
	}

	/// <summary>
	/// The quest "Fetch the Box": Find (done by the flag found_box) leads to Return; Paid ends it.
	/// It is one of the quest manager's quests.
	/// </summary>
	private Quest MakeQuest()
	{
		Quest quest = new GameObject("Fetch Quest").AddComponent<Quest>();
		quest.questName = "Fetch the Box";
		QuestStep find = AddStep(quest, "Find", "Find the box");
		FlagQuestCondition found = find.gameObject.AddComponent<FlagQuestCondition>();
		found.requiredKey = "found_box";
		found.stepDescription = "Box found";
		find.nextStep = AddStep(quest, "Return", "Bring the box back");
		AddStep(quest, "Paid", "Done");
		// Each call registers another quest with the manager, so repeated calls add separate
		// quests that share the same name.
		QuestManager.GetInstance().quests.Add(quest);
		return quest;
	}

	private QuestStep AddStep(Quest quest, string name, string description)
	{
		QuestStep step = new GameObject(name).AddComponent<QuestStep>();
		// The steps are created as children of the quest, in the order they are added: Find,
		// Return, Paid.
		step.transform.parent = quest.transform;
		step.stepDescription = description;
		return step;
	}

	/// <summary>
	/// Text assets as a level's computer topics hold them, written as files under the Resources
	/// folder and loaded from there.
	/// </summary>
	private List<TextAsset> WriteTextAssets(params string[] names_and_texts)
	{
		string folder = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Conversation Tests");
		// The files are written under the Resources folder next to the test binaries, and
		// Resources.Load takes a path relative to that folder without the .txt extension.
		Directory.CreateDirectory(folder);
		List<TextAsset> assets = new List<TextAsset>();
		try
		{
			// The arguments come in name, text pairs. An odd count makes names_and_texts[i + 1]
			// throw IndexOutOfRangeException.
			for(int i = 0; i < names_and_texts.Length; i += 2)
			{
				File.WriteAllText(Path.Combine(folder, names_and_texts[i] + ".txt"), names_and_texts[i + 1]);
				assets.Add(Resources.Load<TextAsset>("Conversation Tests/" + names_and_texts[i]));
			}
		}
		finally
		{
			// The folder is deleted in finally, so no files stay behind even if a write or a load
			// throws.
			Directory.Delete(folder, true);
		}
		return assets;
	}

	/// <summary>
	/// The texts of the choices on screen, sorted.
	/// </summary>
	private List<string> ChoiceTexts(BaseList<TopicChoice> list)
	{
		List<string> texts = new List<string>();
		// A hidden list gives an empty result, so the result is also empty when no choices are on
		// screen.
		if(list.gameObject.activeSelf)
		{
			foreach(TopicChoiceListItem row in list.GetComponentsInChildren<TopicChoiceListItem>())
			{
				texts.Add(row.GetItem().choiceText);
			}
		}
		texts.Sort(System.StringComparer.Ordinal);
		return texts;
	}

	private void Click(BaseList<TopicChoice> list, string text)
	{
		foreach(TopicChoiceListItem row in list.GetComponentsInChildren<TopicChoiceListItem>())
		{
			if(row.GetItem().choiceText == text)
			{
				Click(row);
				return;
			}
		}
		// A missing choice fails the test with its text instead of clicking nothing.
		Assert.Fail("No choice " + text);
	}

	private BaseListItem<BaseItem> ListItemFor(ContainerList list, string name)
	{
		foreach(BaseItem item in list.GetItems())
		{
			if(item.GetItemName() == name)
			{
				return list.GetListItemForItem(item);
			}
		}
		// Returns null when the list has no item of that name. The test passes the result on to
		// OnItemClicked unchecked.
		return null;
	}
}

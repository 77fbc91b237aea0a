using System;
using System.Collections.Generic;
using System.IO;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Base of the tests: each test starts on a fresh engine, with the scene hook of the start
/// program and its own persistent folder, as the game starts in the example. It holds the set-up
/// that the tests share: starting a level, pressing keys and popup buttons, reading the HUD, and
/// building characters, items, buffs, clips, topics and cutscenes in code.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string _dataPath;

	protected GameTest()
	{
		_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(_dataPath);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _dataPath);
		// The game keeps its data files (config, saves, mod lists) in its working folder.
		Directory.SetCurrentDirectory(_dataPath);
		EngineHost.Reset();
		Program.SetUp();
		Globals.isQuitting = false;
		Globals.globalsInitialized = false;
		Dungeon.isInControlledScene = false;
		UnityEngine.Random.seed = 1;
	}

	public void Dispose()
	{
		EngineHost.Reset();
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		Directory.Delete(_dataPath, true);
	}

	/// <summary>Loads the level as the game does and runs it until it has started, then two frames for the new player.</summary>
	protected static Player StartLevel(string level_name = "Test Level")
	{
		Globals.GetInstance().LoadLevel(level_name);
		WaitForLevelStart();
		EngineHost.RunFrames(2);
		return Globals.GetInstance().GetPlayer();
	}

	/// <summary>Runs a frame, then more until the level being loaded has started; returns its dungeon.</summary>
	protected static Dungeon WaitForLevelStart()
	{
		EngineHost.RunFrame();
		for (int i = 0; i < 200 && (Globals.GetInstance().GetDungeon() == null || !Globals.GetInstance().GetDungeon().IsLevelStarted()); i++)
		{
			EngineHost.RunFrame();
		}
		return Globals.GetInstance().GetDungeon();
	}

	/// <summary>Holds the key down for some frames, then lets it go for as many.</summary>
	protected static void Press(KeyCode key, int frames = 1)
	{
		EngineHost.SetKey(key, true);
		EngineHost.RunFrames(frames);
		EngineHost.SetKey(key, false);
		EngineHost.RunFrames(frames);
	}

	/// <summary>Clicks it with the left mouse button.</summary>
	protected static void Click(IPointerClickHandler target)
	{
		target.OnPointerClick(new PointerEventData { button = PointerEventData.InputButton.Left });
	}

	/// <summary>The labels of the open popup's buttons, past the hotkey's ") " prefix if there is one.</summary>
	protected static List<string> ButtonLabels()
	{
		List<string> labels = new List<string>();
		foreach (PopupButton button in PopupWidgets<PopupButton>())
		{
			string text = button.label.text;
			int start = text.IndexOf(") ");
			labels.Add(start < 0 ? text : text.Substring(start + 2));
		}
		return labels;
	}

	/// <summary>Clicks the open popup's button with that label, as the player does with the mouse.</summary>
	protected static void PressButton(string label)
	{
		foreach (PopupButton button in PopupWidgets<PopupButton>())
		{
			if (button.label.text.EndsWith(label))
			{
				Click(button);
				return;
			}
		}
		Assert.Fail("No button " + label);
	}

	/// <summary>The open popup's widgets of that type, in order.</summary>
	protected static List<T> PopupWidgets<T>() where T : PopupWidget
	{
		List<T> found = new List<T>();
		foreach (PopupWidget widget in Globals.GetInstance().popup.widgets)
		{
			if (widget is T)
			{
				found.Add((T)widget);
			}
		}
		return found;
	}

	/// <summary>The texts of the HUD's combat messages, oldest first: those shown, or the hidden ones too.</summary>
	protected static List<string> CombatMessages(bool include_hidden = false)
	{
		List<string> messages = new List<string>();
		foreach (Text text in Globals.GetInstance().GetDungeon().hud.combatMessageList.GetComponentsInChildren<Text>(include_hidden))
		{
			messages.Add(text.text);
		}
		return messages;
	}

	/// <summary>The newest combat message that the HUD shows.</summary>
	protected static string LastCombatMessage()
	{
		List<string> messages = CombatMessages();
		return messages[messages.Count - 1];
	}

	/// <summary>A new object under the parent, at its origin.</summary>
	protected static GameObject MakeChild(GameObject parent, string name)
	{
		GameObject child = new GameObject(name);
		child.transform.SetParent(parent.transform, false);
		return child;
	}

	/// <summary>A character of a race built in code (an empty model) and a faction of its own; setup runs before it wakes.</summary>
	protected static T MakeCharacter<T>(string name, Vector3 position, Action<T> setup = null) where T : BaseCharacter
	{
		GameObject model = new GameObject(name + " Model");
		model.SetActive(false);
		CharacterModel character_model = model.AddComponent<CharacterModel>();
		character_model.head = MakeChild(model, "Head");
		model.AddComponent<Animation>().AddClip(MakeAnimationClip("Idle"), "Idle");
		GameObject race_object = new GameObject("Race");
		race_object.SetActive(false);
		Race race = race_object.AddComponent<Race>();
		race.characterModelPrefab = character_model;
		race.footstepEffect = MakeChild(race_object, "Footstep");
		Race.MoveAnimSet standing = new Race.MoveAnimSet();
		standing.referenceSpeed = 0f;
		standing.forward = standing.back = standing.left = standing.right = "Idle";
		Race.MoveAnimClassSet moves = new Race.MoveAnimClassSet();
		moves.moveAnimSets = new List<Race.MoveAnimSet> { standing };
		race.moveAnimations = new List<Race.MoveAnimClassSet> { moves };
		return MakeCharacter<T>(name, position, race, race_object.AddComponent<Faction>(), setup);
	}

	/// <summary>A character of the player's race and faction (from Resources) with 20 health; setup runs before it wakes.</summary>
	protected static T MakeHuman<T>(string name, Vector3 position, Action<T> setup = null) where T : BaseCharacter
	{
		Race race = ((GameObject)Resources.Load("Races/Human")).GetComponent<Race>();
		Faction faction = ((GameObject)Resources.Load("Factions/Player")).GetComponent<Faction>();
		return MakeCharacter<T>(name, position, race, faction, delegate(T character)
		{
			character.characterName = name;
			CharacterAttribute max_hp = new CharacterAttribute();
			max_hp.attributeName = "MAX_HP";
			max_hp.currentValue = 20f;
			character.attributes = new List<CharacterAttribute> { max_hp };
			if (setup != null)
			{
				setup(character);
			}
		});
	}

	/// <summary>A character of that race and faction, with a controller, a seeker and an inventory; setup runs before it wakes.</summary>
	protected static T MakeCharacter<T>(string name, Vector3 position, Race race, Faction faction, Action<T> setup) where T : BaseCharacter
	{
		GameObject obj = new GameObject(name);
		obj.SetActive(false);
		obj.transform.position = position;
		obj.layer = LayerMask.NameToLayer("Character Containers");
		obj.AddComponent<CharacterController>();
		obj.AddComponent<Seeker>();
		T character = obj.AddComponent<T>();
		character.characterRace = race;
		character.faction = faction;
		character.inventory = obj.AddComponent<Container>();
		if (setup != null)
		{
			setup(character);
		}
		obj.SetActive(true);
		return character;
	}

	/// <summary>A state machine that starts in one state and, given an event, leaves it for the next.</summary>
	protected static FsmTemplate MakeTemplate(string start, string event_name = null, string next = null)
	{
		FsmTemplate template = new FsmTemplate();
		FsmState from = new FsmState();
		from.Name = start;
		template.fsm.States = new List<FsmState> { from };
		if (event_name != null)
		{
			FsmTransition transition = new FsmTransition();
			transition.EventName = event_name;
			transition.ToState = next;
			from.Transitions.Add(transition);
			FsmState to = new FsmState();
			to.Name = next;
			template.fsm.States.Add(to);
		}
		return template;
	}

	/// <summary>An item made in code: named, with those tags, pooled (it stacks).</summary>
	protected static BaseItem MakeItem(string name, string tags = "")
	{
		return MakeItem<BaseItem>(name, tags);
	}

	/// <summary>An item of that type made in code: named, with those tags, pooled (it stacks).</summary>
	protected static T MakeItem<T>(string name, string tags = "") where T : BaseItem
	{
		T item = new GameObject(name).AddComponent<T>();
		item.itemName = name;
		item.itemTags = tags;
		item.pooled = true;
		return item;
	}

	/// <summary>A buff made in code that stands for an asset, which no level load destroys.</summary>
	protected static BaseBuff MakeBuff(string buff_name, BaseBuff.BuffType type = BaseBuff.BuffType.Normal, int max_stacks = 1)
	{
		BaseBuff buff = new GameObject(buff_name).AddComponent<BaseBuff>();
		buff.buffName = buff_name;
		buff.buffType = type;
		buff.maxStacks = max_stacks;
		UnityEngine.Object.DontDestroyOnLoad(buff.gameObject);
		return buff;
	}

	/// <summary>A blank animation clip of that name, that many seconds long.</summary>
	protected static AnimationClip MakeAnimationClip(string name, float length = 0f)
	{
		AnimationClip clip = new AnimationClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	/// <summary>A blank sound of that name, that many seconds long.</summary>
	protected static AudioClip MakeAudioClip(string name, float length)
	{
		AudioClip clip = new AudioClip();
		clip.name = name;
		clip.length = length;
		return clip;
	}

	/// <summary>A voice line of the topic: a blank sound named after its captions.</summary>
	protected static VoiceClip MakeVoiceLine(string topic, float length, string captions)
	{
		VoiceClip line = new VoiceClip();
		line.topic = topic;
		line.captions = captions;
		line.clip = MakeAudioClip(captions, length);
		return line;
	}

	/// <summary>A non-character actor of that name, woken.</summary>
	protected static NonCharacterNPC MakeActor(string name)
	{
		NonCharacterNPC actor = new GameObject(name).AddComponent<NonCharacterNPC>();
		actor.characterName = name;
		EngineHost.RunFrame();
		return actor;
	}

	/// <summary>An empty topic of that name.</summary>
	protected static Topic MakeTopic(string name)
	{
		return new GameObject(name).AddComponent<Topic>();
	}

	/// <summary>Adds a line to the topic, with a blank sound of that length if it has one.</summary>
	protected static void AddLine(Topic topic, string text, float sound_length = 0f)
	{
		TopicNode node = topic.gameObject.AddComponent<TopicNode>();
		node.topicText = text;
		if (sound_length > 0f)
		{
			node.topicSound = new AudioClip();
			node.topicSound.length = sound_length;
		}
	}

	/// <summary>Adds a node to the topic that sets the global flag.</summary>
	protected static void AddFlag(Topic topic, string flag)
	{
		FlagTopicNode node = topic.gameObject.AddComponent<FlagTopicNode>();
		node.flag = flag;
		node.globalFlag = true;
	}

	/// <summary>Adds a choice to the topic that leads to the destination.</summary>
	protected static TopicChoice AddChoice(Topic topic, string text, Topic destination)
	{
		TopicChoice choice = topic.gameObject.AddComponent<TopicChoice>();
		choice.choiceText = text;
		choice.choiceTopic = destination;
		return choice;
	}

	/// <summary>Adds an action of that type to the cutscene's inactive root, on a child of its own.</summary>
	protected static T AddAction<T>(GameObject root) where T : CutsceneAction
	{
		return MakeChild(root, typeof(T).Name).AddComponent<T>();
	}

	/// <summary>The root's cutscene, woken: it takes its actions from the root's children, so they are made first.</summary>
	protected static Cutscene MakeCutscene(GameObject root)
	{
		Cutscene cutscene = root.AddComponent<Cutscene>();
		root.SetActive(true);
		return cutscene;
	}

	/// <summary>A door placed without a room, as the level's doors are built before their exits are known.</summary>
	protected static Door MakeDoor(Vector3 position)
	{
		GameObject door_object = new GameObject("Door");
		door_object.transform.position = position;
		door_object.AddComponent<BoxCollider>();
		door_object.SetActive(false);
		Door door = door_object.AddComponent<Door>();
		door_object.SetActive(true);
		EngineHost.RunFrame();
		return door;
	}
}

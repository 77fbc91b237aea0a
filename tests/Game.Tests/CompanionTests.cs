using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CompanionTests : GameTest
{
	/// <summary>
	/// The player's companion trigger recruits a character with the required tags that comes
	/// near, once the level has started: an enemy stops fighting and the link goes both ways.
	/// Characters without the tags, and NPCs, are left alone.
	/// </summary>
	[Fact]
	public void CharactersWithTheTagsThatComeNearJoinThePlayer()
	{
		StartLevel();
		Player player = Globals.GetInstance().GetPlayer();
		GameObject trigger_object = new GameObject("Companion Trigger");
		trigger_object.transform.SetParent(player.transform, false);
		trigger_object.AddComponent<CompanionTrigger>().requiredTags = "stray";

		Vector3 far = player.transform.position + new Vector3(30f, 0f, 0f);
		Enemy dog = MakeCharacter<Enemy>("Dog", far, "stray");
		Enemy rat = MakeCharacter<Enemy>("Rat", far + new Vector3(0f, 0f, 5f), "vermin");
		NPC stranger = MakeCharacter<NPC>("Stranger", far + new Vector3(0f, 0f, 10f), "stray");
		EngineHost.RunFrames(2);
		dog.SetTarget(player);
		dog.SetInCombat(true);
		EngineHost.RunFrames(2);
		Assert.Empty(player.companions);

		dog.transform.position = player.transform.position + new Vector3(3f, 0f, 0f);
		rat.transform.position = player.transform.position + new Vector3(0f, 0f, 3f);
		stranger.transform.position = player.transform.position + new Vector3(-3f, 0f, 0f);
		EngineHost.RunFrames(2);
		Assert.Equal(new BaseCharacter[] { dog }, player.companions);
		Assert.Contains(player, dog.companions);
		Assert.Null(dog.GetTarget());
		Assert.False(dog.IsInCombat());
	}

	/// <summary>
	/// Sending companions home (a topic node) hides those that have an NPC saver and files them in
	/// the "limbo" area; the others stay with the player. A cutscene can hide and show the rest.
	/// </summary>
	[Fact]
	public void CompanionsWithASaverAreSentToLimboAndTheRestStay()
	{
		StartLevel();
		Player player = Globals.GetInstance().GetPlayer();
		Vector3 near = player.transform.position + new Vector3(5f, 0f, 0f);
		NPC robot = MakeCharacter<NPC>("Robot", near, "", character =>
		{
			NPCSaver saver = character.gameObject.AddComponent<NPCSaver>();
			saver.identifierName = "robot";
			saver.saveablePath = "";
		});
		Enemy dog = MakeCharacter<Enemy>("Dog", near + new Vector3(0f, 0f, 3f), "");
		EngineHost.RunFrames(2);
		player.AddCompanion(robot);
		player.AddCompanion(dog);

		Topic topic = new GameObject("Go Home").AddComponent<Topic>();
		topic.gameObject.AddComponent<SendCompanionsHomeNode>();
		Globals.GetInstance().GetDungeon().conversationTopicHandler.SetTopic(topic, null, player);
		EngineHost.RunFrames(3);

		Assert.Equal(new BaseCharacter[] { dog }, player.companions);
		Assert.DoesNotContain(player, robot.companions);
		NPCSaver robot_saver = robot.GetComponent<NPCSaver>();
		Assert.False(robot.gameObject.activeSelf);
		Assert.True(robot_saver.ghosted);
		Assert.Equal("limbo", robot_saver.areaName);
		Assert.Contains(robot_saver.data, Globals.GetInstance().GetAreaSaveData("limbo").data);
		Assert.Contains("Your companions were sent home.", Globals.GetInstance().GetDungeon().hud.combatMessageList.GetComponentsInChildren<Text>(true).Select(text => text.text));

		Globals.GetInstance().cutscene.LoadCutscene(ToggleCompanions(false));
		Globals.GetInstance().cutscene.Play();
		EngineHost.RunFrames(2);
		Assert.False(dog.gameObject.activeSelf);
		Globals.GetInstance().cutscene.LoadCutscene(ToggleCompanions(true));
		Globals.GetInstance().cutscene.Play();
		EngineHost.RunFrames(2);
		Assert.True(dog.gameObject.activeSelf);
		Assert.False(robot.gameObject.activeSelf);
	}

	/// <summary>
	/// A companion with an NPC saver follows the player to the next level and is placed behind
	/// them; while it follows the player it runs its companion state machine.
	/// </summary>
	[Fact]
	public void ASavedCompanionTravelsWithThePlayer()
	{
		StartLevel();
		Player player = Globals.GetInstance().GetPlayer();
		NPC robot = MakeCharacter<NPC>("Robot", player.transform.position + new Vector3(10f, 0f, 0f), "", character =>
		{
			NPCSaver saver = character.gameObject.AddComponent<NPCSaver>();
			saver.identifierName = "robot";
			saver.saveablePath = "";
			character.defaultFSM = Template("Idle");
			character.companionFSM = Template("Following");
		});
		Enemy dog = MakeCharacter<Enemy>("Dog", player.transform.position + new Vector3(0f, 0f, 10f), "");
		EngineHost.RunFrames(2);
		Assert.Equal("Idle", robot.GetComponentInChildren<PlayMakerFSM>().Fsm.ActiveStateName);
		player.AddCompanion(robot);
		player.AddCompanion(dog);
		Assert.Equal("Following", robot.GetComponentInChildren<PlayMakerFSM>().Fsm.ActiveStateName);

		Globals.GetInstance().LoadLevel("Home");
		WaitForStart();
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.True(robot != null);
		Assert.True(robot.gameObject.activeInHierarchy);
		Vector3 behind = robot.transform.position - player.transform.position;
		behind.y = 0f;
		Assert.InRange(behind.magnitude, 1f, 3f);
		Assert.Contains(robot, player.companions);
	}

	private static FsmTemplate Template(string state_name)
	{
		FsmTemplate template = new FsmTemplate();
		FsmState state = new FsmState();
		state.Name = state_name;
		template.fsm.States = new List<FsmState> { state };
		return template;
	}

	private static Cutscene ToggleCompanions(bool active)
	{
		GameObject root = new GameObject("Toggle Companions");
		root.SetActive(false);
		GameObject step = new GameObject("Step");
		step.transform.parent = root.transform;
		step.AddComponent<CA_ToggleCompanions>().active = active;
		Cutscene cutscene = root.AddComponent<Cutscene>();
		cutscene.cutsceneActionContainers = new List<GameObject>();
		root.SetActive(true);
		return cutscene;
	}

	private void StartLevel()
	{
		Application.LoadLevel("Test Level");
		WaitForStart();
	}

	private void WaitForStart()
	{
		EngineHost.RunFrame();
		for (int i = 0; i < 100 && (Globals.GetInstance().GetDungeon() == null || !Globals.GetInstance().GetDungeon().IsLevelStarted()); i++)
		{
			EngineHost.RunFrame();
		}
	}

	// A character built in code, as in CharacterCombatTests: a race with an empty model, a
	// faction, an inventory and a path seeker.
	private T MakeCharacter<T>(string name, Vector3 position, string tags, System.Action<T> setup = null) where T : BaseCharacter
	{
		GameObject model = new GameObject(name + " Model");
		model.SetActive(false);
		CharacterModel character_model = model.AddComponent<CharacterModel>();
		character_model.head = new GameObject("Head");
		character_model.head.transform.parent = model.transform;
		AnimationClip idle = new AnimationClip();
		idle.name = "Idle";
		model.AddComponent<Animation>().AddClip(idle, "Idle");
		GameObject race = new GameObject("Race");
		race.SetActive(false);
		Race character_race = race.AddComponent<Race>();
		character_race.characterModelPrefab = character_model;
		character_race.footstepEffect = new GameObject("Footstep");
		character_race.footstepEffect.transform.parent = race.transform;
		Race.MoveAnimSet standing = new Race.MoveAnimSet();
		standing.referenceSpeed = 0f;
		standing.forward = standing.back = standing.left = standing.right = "Idle";
		Race.MoveAnimClassSet moves = new Race.MoveAnimClassSet();
		moves.moveAnimSets = new List<Race.MoveAnimSet> { standing };
		character_race.moveAnimations = new List<Race.MoveAnimClassSet> { moves };
		GameObject obj = new GameObject(name);
		obj.SetActive(false);
		obj.transform.position = position;
		obj.layer = LayerMask.NameToLayer("Character Containers");
		obj.AddComponent<CharacterController>();
		obj.AddComponent<Seeker>();
		T character = obj.AddComponent<T>();
		character.defaultTags = tags;
		character.characterRace = character_race;
		character.faction = race.AddComponent<Faction>();
		character.inventory = obj.AddComponent<Container>();
		if (setup != null)
		{
			setup(character);
		}
		foreach (Component component in new Component[] { character, character_model, character_race, character.faction, character.inventory })
		{
			Serialized(component);
		}
		obj.SetActive(true);
		return character;
	}

	// As Unity's serializer leaves them: no null strings, lists or arrays in public fields.
	private static void Serialized(Component component)
	{
		foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			if (field.GetValue(component) != null || field.IsDefined(typeof(System.NonSerializedAttribute)))
			{
				continue;
			}
			if (field.FieldType == typeof(string))
			{
				field.SetValue(component, "");
			}
			else if (field.FieldType.IsArray)
			{
				field.SetValue(component, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
			}
			else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
			{
				field.SetValue(component, System.Activator.CreateInstance(field.FieldType));
			}
		}
	}
}

using UnityEngine;
using Xunit;

public class CompanionTests : GameTest
{
	/// <summary>
	/// The player's companion trigger recruits a friend (a character tagged "friend") that comes
	/// near, once the level has started: an enemy stops fighting and the link goes both ways.
	/// Characters without the tags, and NPCs, are left alone.
	/// </summary>
	[Fact]
	public void CharactersWithTheTagsThatComeNearJoinThePlayer()
	{
		Player player = StartLevel();

		Vector3 far = player.transform.position + new Vector3(30f, 0f, 0f);
		Enemy dog = MakeCharacter<Enemy>("Dog", far, character => character.defaultTags = "friend");
		Enemy rat = MakeCharacter<Enemy>("Rat", far + new Vector3(0f, 0f, 5f), character => character.defaultTags = "vermin");
		NPC stranger = MakeCharacter<NPC>("Stranger", far + new Vector3(0f, 0f, 10f), character => character.defaultTags = "friend");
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
		Player player = StartLevel();
		Vector3 near = player.transform.position + new Vector3(5f, 0f, 0f);
		NPC robot = MakeCharacter<NPC>("Robot", near, character =>
		{
			NPCSaver saver = character.gameObject.AddComponent<NPCSaver>();
			saver.identifierName = "robot";
			saver.saveablePath = "";
		});
		Enemy dog = MakeCharacter<Enemy>("Dog", near + new Vector3(0f, 0f, 3f));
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
		Assert.Contains("Your companions were sent home.", CombatMessages(true));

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
		Player player = StartLevel();
		NPC robot = MakeCharacter<NPC>("Robot", player.transform.position + new Vector3(10f, 0f, 0f), character =>
		{
			NPCSaver saver = character.gameObject.AddComponent<NPCSaver>();
			saver.identifierName = "robot";
			saver.saveablePath = "";
			character.defaultFSM = MakeTemplate("Idle");
			character.companionFSM = MakeTemplate("Following");
		});
		Enemy dog = MakeCharacter<Enemy>("Dog", player.transform.position + new Vector3(0f, 0f, 10f));
		EngineHost.RunFrames(2);
		Assert.Equal("Idle", robot.GetComponentInChildren<PlayMakerFSM>().Fsm.ActiveStateName);
		player.AddCompanion(robot);
		player.AddCompanion(dog);
		Assert.Equal("Following", robot.GetComponentInChildren<PlayMakerFSM>().Fsm.ActiveStateName);

		StartLevel("Home");
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.True(robot != null);
		Assert.True(robot.gameObject.activeInHierarchy);
		Vector3 behind = robot.transform.position - player.transform.position;
		behind.y = 0f;
		Assert.InRange(behind.magnitude, 1f, 3f);
		Assert.Contains(robot, player.companions);
	}

	private static Cutscene ToggleCompanions(bool active)
	{
		GameObject root = new GameObject("Toggle Companions");
		root.SetActive(false);
		AddAction<CA_ToggleCompanions>(root).active = active;
		return MakeCutscene(root);
	}
}

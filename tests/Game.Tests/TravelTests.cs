/*
 * Runs each way of changing level from a started level and checks where the player ends up. The
 * car's popup lists unlocked destinations, and area doors save and spawn the player at the door
 * with the matching identifier. The floor and cooler exits step the dungeon level down or return
 * home, and topic nodes load a level and end their topic. Each change is given ten frames to load
 * before the checks.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Travel between areas: the car, area doors, the elevators and the topic nodes that change level.
/// </summary>
public class TravelTests : GameTest
{
	[Fact]
	public void CarOffersTheUnlockedPlacesSavesAndDrivesThere()
	{
		Player player = StartLevel("Home");
		Globals globals = Globals.GetInstance();
		// This key unlocks Cooler CA-3 for the car's list.
		globals.AddKey("can_visit_cooler_3");
		// A level above 1, so the test can see that driving resets it to 1.
		globals.level = 4;
		DungeonStartInteractor car = new GameObject("Car").AddComponent<DungeonStartInteractor>();

		car.OnInteract(player);
		// Home is where the player is, so it gets no button.
		Assert.Equal(new List<string> { "Cooler CA-1", "Cooler CA-3", "Cancel" }, ButtonLabels());

		PressButton("Cooler CA-3");
		Assert.False(globals.popup.IsActive());
		// The game is saved before the drive starts, into the test's working folder.
		Assert.True(File.Exists("savegame.json"));
		Assert.Equal(1, globals.level);
		Assert.True(globals.loadingScreen.IsActive());
		EngineHost.RunFrames(10);
		Assert.Equal("Cooler 3 Exterior", Application.loadedLevelName);
		Assert.True(globals.GetDungeon().IsLevelStarted());
		Assert.False(globals.loadingScreen.IsActive());
		Assert.Same(player, globals.GetPlayer());

		// With the car disabled no popup opens and the HUD says why.
		globals.AddKey("disable_car");
		car = new GameObject("Car").AddComponent<DungeonStartInteractor>();
		car.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.Equal("You can't use your car now.", LastCombatMessage());
	}

	[Fact]
	public void AreaDoorSavesAndPutsThePlayerAtTheMatchingDoorOfTheNextArea()
	{
		// Keeps the usual scene-load handling and, for Home Interior, adds the door whose
		// identifier the outside door names as its exit.
		EngineHost.onSceneLoad = delegate(string level_name)
		{
			Program.OnSceneLoad(level_name);
			if (level_name == "Home Interior")
			{
				AreaDoor inside = new GameObject("Front Door").AddComponent<AreaDoor>();
				inside.identifier = "front_door";
				inside.transform.position = new Vector3(10, 0, 0);
				inside.transform.rotation = Quaternion.Euler(0, 90, 0);
				// Worked example: the spawn offset (0,0,2) is local to the door; turned 90 degrees
				// about y it points along +x, so the player lands at x 10 + 2 = 12, z 0.
				inside.spawnPosition = new Vector3(0, 0, 2);
			}
		};
		Player player = StartLevel("Home");
		AreaDoor door = new GameObject("Door").AddComponent<AreaDoor>();

		// A door without a level does nothing.
		door.OnInteract(player);
		EngineHost.RunFrame();
		Assert.Equal("Home", Application.loadedLevelName);
		// Nothing is saved for a door without a level either.
		Assert.False(File.Exists("savegame.json"));

		door.levelName = "Home Interior";
		door.exitIdentifier = "front_door";
		door.OnInteract(player);
		Assert.True(File.Exists("savegame.json"));
		EngineHost.RunFrames(10);
		Assert.Equal("Home Interior", Application.loadedLevelName);
		// Two units in front of the door, which faces +x.
		Assert.Equal(12f, player.transform.position.x, 3);
		Assert.Equal(0f, player.transform.position.z, 3);
		// The exit identifier is cleared once the player has been placed.
		Assert.Equal(string.Empty, player.exitIdentifier);
	}

	[Fact]
	public void ElevatorsGoOneFloorDownOrHomeOnceTheCoolerIsDone()
	{
		Player player = StartLevel("Cooler 3");
		Globals globals = Globals.GetInstance();
		FloorExitInteractor stairs = new GameObject("Stairs").AddComponent<FloorExitInteractor>();
		EngineHost.RunFrame();

		stairs.OnInteract(player);
		EngineHost.RunFrames(10);
		Assert.Equal("Cooler 3", Application.loadedLevelName);
		Assert.Equal(2, globals.level);
		Assert.Equal(2, globals.GetDungeon().GetDungeonLevel());

		// The completed flag names a key that isn't set yet, so the elevator still goes down a
		// floor.
		globals.GetDungeon().GetLevelType().completedFlag = "cooler_3_complete";
		CoolerExitInteractor elevator = new GameObject("Elevator").AddComponent<CoolerExitInteractor>();
		EngineHost.RunFrame();
		elevator.OnInteract(player);
		PressButton("No");
		Assert.False(globals.popup.IsActive());
		// Answering No closes the popup and leaves the level unchanged.
		Assert.Equal(2, globals.level);
		elevator.OnInteract(player);
		PressButton("Yes!");
		EngineHost.RunFrames(10);
		Assert.Equal("Cooler 3", Application.loadedLevelName);
		Assert.Equal(3, globals.GetDungeon().GetDungeonLevel());

		// Once the Cooler is done the elevator only takes the player home.
		globals.AddKey("cooler_3_complete");
		globals.GetDungeon().GetLevelType().completedFlag = "cooler_3_complete";
		elevator = new GameObject("Elevator").AddComponent<CoolerExitInteractor>();
		EngineHost.RunFrame();
		elevator.OnInteract(player);
		PressButton("Yes!");
		EngineHost.RunFrames(10);
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Equal(1, globals.level);
	}

	[Fact]
	public void TopicNodesChangeTheLevelAndEndTheTopic()
	{
		StartLevel("Home");
		Globals globals = Globals.GetInstance();
		TopicHandler handler = globals.GetDungeon().conversationTopicHandler;
		Topic topic = new GameObject("Drive To Cooler").AddComponent<Topic>();
		LevelChangeNode change = topic.gameObject.AddComponent<LevelChangeNode>();
		change.levelName = "Cooler 2";
		// The node carries both the scene and the dungeon level, checked below as 3.
		change.level = 3;

		handler.SetTopic(topic);
		EngineHost.RunFrames(10);
		Assert.False(handler.IsActive());
		Assert.Equal("Cooler 2", Application.loadedLevelName);
		Assert.Equal(3, globals.GetDungeon().GetDungeonLevel());

		// Fetched again from the dungeon of the newly loaded level.
		handler = globals.GetDungeon().conversationTopicHandler;
		topic = new GameObject("Go Home").AddComponent<Topic>();
		topic.gameObject.AddComponent<GoHomeNode>();
		handler.SetTopic(topic);
		EngineHost.RunFrames(10);
		Assert.False(handler.IsActive());
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Equal(1, globals.level);
	}
}

using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The developer's test-scene components, each doing its one thing.
/// </summary>
public class DevToolTests : GameTest
{
	[Fact]
	public void TheTestSceneToolsSpawnRagdollLogAndForceTheEntranceRoom()
	{
		Room first_room = null;
		EngineHost.onSceneLoad = delegate(string level_name)
		{
			Program.OnSceneLoad(level_name);
			first_room = new GameObject("Test Room").AddComponent<Room>();
			first_room.requiredFlags = "found_house";
			Object.FindObjectOfType<LevelType>().floorTypes.Add(new FloorType());
			new GameObject("Level Tester").AddComponent<LevelTester>();
		};
		StartLevel();

		// The level tester makes its room the only entrance, for anyone to enter.
		FloorType floor = Object.FindObjectOfType<LevelType>().floorTypes[0];
		Assert.Same(first_room, floor.entranceRoom);
		Assert.True(floor.entranceRoomOnly);
		Assert.Equal("", first_room.requiredFlags);
		Assert.False(first_room.gameObject.activeSelf);

		Text build_info = new GameObject("Build Info").AddComponent<Text>();
		build_info.gameObject.AddComponent<BuildInfoDisplay>();
		EngineHost.RunFrame();
		Assert.EndsWith(" Build #1 headless build", build_info.text);

		// Return drops a copy of the prefab at the origin; R ragdolls the model.
		GameObject prefabs = new GameObject("Prefabs");
		prefabs.SetActive(false);
		GameObject dummy = new GameObject("Crash Dummy");
		dummy.transform.parent = prefabs.transform;
		dummy.transform.position = new Vector3(5f, 5f, 5f);
		GameObject model_object = new GameObject("Model");
		Animation animation = model_object.AddComponent<Animation>();
		CharacterModel model = model_object.AddComponent<CharacterModel>();
		Restarter restarter = new GameObject("Restarter").AddComponent<Restarter>();
		restarter.prefab = dummy;
		restarter.model = model;
		Press(KeyCode.Return);
		GameObject copy = GameObject.Find("Crash Dummy(Clone)");
		Assert.NotNull(copy);
		Assert.Equal(Vector3.zero, copy.transform.position);
		Press(KeyCode.R);
		Assert.False(animation.enabled);

		// 0 logs the expression's value; the mismatch finder logs values that differ from those it
		// recorded.
		new GameObject("Expression Test").AddComponent<ExpressionTest>().expression = "3 + 4 * 2";
		RandomMismatchFinder finder = new GameObject("Mismatch Finder").AddComponent<RandomMismatchFinder>();
		finder.Add(0.5f);
		finder.Add(0.25f);
		finder.compare = true;
		TextWriter console = System.Console.Out;
		StringWriter log = new StringWriter();
		System.Console.SetOut(log);
		try
		{
			Press(KeyCode.Alpha0);
			finder.Add(0.5f);
			finder.Add(0.3f);
		}
		finally
		{
			System.Console.SetOut(console);
		}
		Assert.Equal(new string[] { "11", "Mismatch" }, log.ToString().Split(new char[] { '\n', '\r' }, System.StringSplitOptions.RemoveEmptyEntries));
		Assert.Empty(finder.randomTest);
	}
}

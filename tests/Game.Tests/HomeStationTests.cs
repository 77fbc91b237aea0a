using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The stations at home: the house upgrade stands and the robotics lab's companion robot.
/// </summary>
public class HomeStationTests : GameTest
{
	[Fact]
	public void OneHouseUpgradeIsChosenThroughTwoPopupsWithThePermissionKey()
	{
		Player player = StartLevel("Home");
		Globals globals = Globals.GetInstance();
		HouseUpgradeInteractor gym = MakeUpgrade("Gym", "cooler_1_upgrade_gym");
		HouseUpgradeInteractor lab = MakeUpgrade("Lab", "cooler_1_upgrade_lab");

		gym.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.Equal("You must first activate the Serpent Protocol.", LastCombatMessage());

		player.AddKey("can_select_house_upgrade");
		gym.OnInteract(player);
		Assert.Equal("Gym", globals.popup.popupTitle.text);
		PressButton("Select");
		PressButton("No");
		Assert.False(globals.popup.IsActive());
		Assert.False(globals.HasKey("cooler_1_upgrade_gym"));

		gym.OnInteract(player);
		PressButton("Select");
		PressButton("Yes");
		EngineHost.RunFrames(2);
		Assert.True(globals.HasKey("cooler_1_upgrade_gym"));
		Assert.True(globals.HasKey("has_gym"));
		Assert.False(player.HasKey("can_select_house_upgrade"));
		Assert.False(gym.gameObject.activeSelf);
		Assert.Same(gym.transform.Find("Model").GetComponent<Renderer>().material, gym.upgradeStandIn.material);
		Assert.Equal("You've selected Gym!", LastCombatMessage());
		Assert.True(globals.HasKey("gym_cutscene_played"));
		Assert.False(globals.cutscene.IsActive());

		// The other stand is out of reach now, and the chosen one says so.
		lab.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.Equal("You must first activate the Serpent Protocol.", LastCombatMessage());
		gym.OnInteract(player);
		Assert.Equal("You've already selected a Nation Foundation Kit.", LastCombatMessage());
	}

	/// <summary>
	/// The lab's placed robot only marks the spot; the robot saved in this area takes its place at
	/// level start. The lab installs an upgrade for scrap, activates and dismisses the robot.
	/// </summary>
	[Fact]
	public void RoboticsLabUpgradesActivatesAndDismissesTheSavedRobot()
	{
		RoboticsLabInteractor lab = null;
		NPC robot = null;
		BaseBuff plating = null;
		BaseItem scrap = null;
		EngineHost.onSceneLoad = delegate(string level_name)
		{
			Program.OnSceneLoad(level_name);
			// The item and the buff stand for assets, so they are made with the scene they are used in.
			plating = MakeBuff("Armor Plating");
			scrap = MakeItem("Scrap Metal");
			GameObject lab_object = new GameObject("Robotics Lab");
			lab_object.SetActive(false);
			lab = lab_object.AddComponent<RoboticsLabInteractor>();
			lab.scrap = scrap;
			RoboticsLabInteractor.RobotUpgrade upgrade = new RoboticsLabInteractor.RobotUpgrade();
			upgrade.buff = plating;
			lab.robotUpgrades = new List<RoboticsLabInteractor.RobotUpgrade> { upgrade };
			lab.character = MakeRobot("Placed Robot", new Vector3(4, 0, 4));
			// Unity destroys it (in the lab's Awake) before it starts; the stand-in would start it
			// first, so it is kept from starting.
			lab.character.gameObject.SetActive(false);
			robot = MakeRobot("Compandroid", new Vector3(20, 0, 20));
			lab_object.SetActive(true);
		};
		Player player = StartLevel("Home");
		Globals globals = Globals.GetInstance();
		Assert.Same(robot, lab.character);

		lab.OnInteract(player);
		Assert.Equal(new List<string> { "Activate Compandroid", "Heal Compandroid (1 Metal Scrap)", "Install Armor Plating(1 Metal Scrap)", "No" }, ButtonLabels());
		PressButton("Install Armor Plating(1 Metal Scrap)");
		Assert.Equal(0, robot.GetBuffLevel(plating));
		Assert.Equal("You don't have enough Scrap Metal!", LastCombatMessage());

		globals.globalContainer.AddItem(scrap);
		lab.OnInteract(player);
		PressButton("Install Armor Plating(1 Metal Scrap)");
		Assert.Equal(1, robot.GetBuffLevel(plating));
		Assert.Equal(0, globals.globalContainer.GetItemCount(scrap));

		lab.OnInteract(player);
		Assert.DoesNotContain("Install Armor Plating(1 Metal Scrap)", ButtonLabels());
		PressButton("Activate Compandroid");
		Assert.Contains(robot, player.companions);
		Assert.Equal("Compandroid is now following you!", LastCombatMessage());

		lab.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.DoesNotContain(robot, player.companions);
		Assert.Equal("Compandroid has been dismissed.", LastCombatMessage());
	}

	/// <summary>With no robot saved, the lab builds one from its robot's prefab for a scrap.</summary>
	[Fact]
	public void RoboticsLabBuildsARobotFromItsPrefab()
	{
		RoboticsLabInteractor lab = null;
		BaseItem scrap = null;
		EngineHost.onSceneLoad = delegate(string level_name)
		{
			Program.OnSceneLoad(level_name);
			scrap = MakeItem("Scrap Metal");
			GameObject lab_object = new GameObject("Robotics Lab");
			lab_object.SetActive(false);
			lab = lab_object.AddComponent<RoboticsLabInteractor>();
			lab.scrap = scrap;
			lab.character = MakeRobot("Placed Robot", new Vector3(4, 0, 4));
			lab.character.gameObject.SetActive(false);
			lab_object.SetActive(true);
		};
		Player player = StartLevel("Home");
		player.GetInventory().AddItem(scrap);

		lab.OnInteract(player);
		PressButton("Okay");
		Assert.Equal("Compandroid", lab.character.characterName);
		Assert.Equal(new Vector3(4, 0, 4), lab.character.transform.position);
		Assert.Equal(0, player.GetInventory().GetItemCount(scrap));
		EngineHost.RunFrame();
		lab.OnInteract(player);
		Assert.Equal("Activate Compandroid", ButtonLabels()[0]);
	}

	private HouseUpgradeInteractor MakeUpgrade(string upgrade_name, string key)
	{
		GameObject stand = new GameObject(upgrade_name + " Kit");
		GameObject model = new GameObject("Model");
		model.transform.SetParent(stand.transform, false);
		model.AddComponent<MeshRenderer>().material = new Material();
		HouseUpgradeInteractor upgrade = stand.AddComponent<HouseUpgradeInteractor>();
		upgrade.upgradeName = upgrade_name;
		upgrade.grantedKeys = new List<string> { key, "has_" + upgrade_name.ToLower() };
		upgrade.upgradeStandIn = new GameObject(upgrade_name + " Stand-in").AddComponent<MeshRenderer>();
		// A cutscene that only sets a flag.
		GameObject cutscene = new GameObject(upgrade_name + " Cutscene");
		cutscene.SetActive(false);
		AddAction<CA_Flag>(cutscene).flag = upgrade_name.ToLower() + "_cutscene_played";
		upgrade.cutscene = MakeCutscene(cutscene);
		return upgrade;
	}

	/// <summary>
	/// The companion robot: a character built in code with an NPC saver.
	/// </summary>
	private NPC MakeRobot(string robot_name, Vector3 position)
	{
		return MakeCharacter<NPC>(robot_name, position, robot =>
		{
			robot.characterName = "Compandroid";
			NPCSaver saver = robot.gameObject.AddComponent<NPCSaver>();
			saver.identifierName = "compandroid";
			saver.saveablePath = "Robots/Compandroid";
		});
	}
}

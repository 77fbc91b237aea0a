using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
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
		Press("Select");
		Press("No");
		Assert.False(globals.popup.IsActive());
		Assert.False(globals.HasKey("cooler_1_upgrade_gym"));

		gym.OnInteract(player);
		Press("Select");
		Press("Yes");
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
			scrap = new GameObject("Scrap Metal").AddComponent<BaseItem>();
			scrap.itemName = "Scrap Metal";
			scrap.pooled = true;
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
		Press("Install Armor Plating(1 Metal Scrap)");
		Assert.Equal(0, robot.GetBuffLevel(plating));
		Assert.Equal("You don't have enough Scrap Metal!", LastCombatMessage());

		globals.globalContainer.AddItem(scrap);
		lab.OnInteract(player);
		Press("Install Armor Plating(1 Metal Scrap)");
		Assert.Equal(1, robot.GetBuffLevel(plating));
		Assert.Equal(0, globals.globalContainer.GetItemCount(scrap));

		lab.OnInteract(player);
		Assert.DoesNotContain("Install Armor Plating(1 Metal Scrap)", ButtonLabels());
		Press("Activate Compandroid");
		Assert.Contains(robot, player.companions);
		Assert.Equal("Compandroid is now following you!", LastCombatMessage());

		lab.OnInteract(player);
		Assert.False(globals.popup.IsActive());
		Assert.DoesNotContain(robot, player.companions);
		Assert.Equal("Compandroid has been dismissed.", LastCombatMessage());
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
		GameObject step = new GameObject("Flag");
		step.transform.SetParent(cutscene.transform, false);
		step.AddComponent<CA_Flag>().flag = upgrade_name.ToLower() + "_cutscene_played";
		upgrade.cutscene = cutscene.AddComponent<Cutscene>();
		upgrade.cutscene.cutsceneActionContainers = new List<GameObject>();
		cutscene.SetActive(true);
		return upgrade;
	}

	/// <summary>
	/// An NPC built in code with an NPC saver: a race with an empty model, a faction, an inventory
	/// and a path seeker.
	/// </summary>
	private NPC MakeRobot(string robot_name, Vector3 position)
	{
		GameObject model = new GameObject(robot_name + " Model");
		model.SetActive(false);
		CharacterModel character_model = model.AddComponent<CharacterModel>();
		character_model.head = new GameObject("Head");
		character_model.head.transform.parent = model.transform;
		AnimationClip idle = new AnimationClip();
		idle.name = "Idle";
		model.AddComponent<Animation>().AddClip(idle, "Idle");
		Race race = new GameObject("Race").AddComponent<Race>();
		race.characterModelPrefab = character_model;
		race.footstepEffect = new GameObject("Footstep");
		Race.MoveAnimSet standing = new Race.MoveAnimSet();
		standing.forward = standing.back = standing.left = standing.right = "Idle";
		Race.MoveAnimClassSet moves = new Race.MoveAnimClassSet();
		moves.moveAnimSets = new List<Race.MoveAnimSet> { standing };
		race.moveAnimations = new List<Race.MoveAnimClassSet> { moves };
		GameObject robot_object = new GameObject(robot_name);
		robot_object.SetActive(false);
		robot_object.transform.position = position;
		robot_object.AddComponent<CharacterController>();
		robot_object.AddComponent<Seeker>();
		NPC robot = robot_object.AddComponent<NPC>();
		robot.characterName = "Compandroid";
		robot.characterRace = race;
		robot.faction = race.gameObject.AddComponent<Faction>();
		robot.inventory = robot_object.AddComponent<Container>();
		NPCSaver saver = robot_object.AddComponent<NPCSaver>();
		saver.identifierName = "compandroid";
		saver.saveablePath = "Robots/Compandroid";
		foreach (Component component in new Component[] { robot, character_model, race, robot.faction, robot.inventory })
		{
			Serialized(component);
		}
		robot_object.SetActive(true);
		return robot;
	}

	// As Unity's serializer leaves them: no null strings or lists in public fields.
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

	private BaseBuff MakeBuff(string buff_name)
	{
		BaseBuff buff = new GameObject(buff_name).AddComponent<BaseBuff>();
		buff.buffName = buff_name;
		Serialized(buff);
		return buff;
	}

	private Player StartLevel(string level_name)
	{
		Globals.GetInstance().LoadLevel(level_name);
		EngineHost.RunFrames(10);
		return Globals.GetInstance().GetPlayer();
	}

	private List<string> ButtonLabels()
	{
		List<string> labels = new List<string>();
		foreach (PopupWidget widget in Globals.GetInstance().popup.widgets)
		{
			if (widget is PopupButton)
			{
				// Past the hotkey's ") " prefix, where there is one.
				string text = ((PopupButton)widget).label.text;
				int start = text.IndexOf(") ");
				labels.Add(start < 0 ? text : text.Substring(start + 2));
			}
		}
		return labels;
	}

	/// <summary>
	/// Clicks the popup's button with that label, as the player does with the mouse.
	/// </summary>
	private void Press(string label)
	{
		foreach (PopupWidget widget in Globals.GetInstance().popup.widgets)
		{
			if (widget is PopupButton && ((PopupButton)widget).label.text.EndsWith(label))
			{
				((PopupButton)widget).OnPointerClick(new PointerEventData());
				return;
			}
		}
		Assert.Fail("No button " + label);
	}

	private string LastCombatMessage()
	{
		Text[] messages = Globals.GetInstance().GetDungeon().hud.combatMessageList.GetComponentsInChildren<Text>();
		return messages[messages.Length - 1].text;
	}
}

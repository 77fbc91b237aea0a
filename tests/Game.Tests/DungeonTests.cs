using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DungeonTests : GameTest
{
	[Fact]
	public void GeneratedFloorJoinsRoomsOnTheGrid()
	{
		Dungeon dungeon = StartGeneratedFloor(7);

		Room[] rooms = Object.FindObjectsOfType<Room>();
		Assert.True(rooms.Length >= 5, "rooms placed: " + rooms.Length);
		HashSet<Vector3> cells = new HashSet<Vector3>();
		int joined = 0;
		foreach (Room room in rooms)
		{
			Assert.True(OnStep(room.transform.position.x, Dungeon.gridUnit) && OnStep(room.transform.position.z, Dungeon.gridUnit));
			Assert.True(OnStep(room.transform.eulerAngles.y, 90f));
			foreach (Vector3 cell in room.GetOccupiedSpaces())
			{
				Assert.True(cells.Add(dungeon.GetGridPosition(cell)), room.name + " overlaps another room");
				Assert.Same(room, dungeon.GetRoomAtPosition(cell));
			}
			foreach (RoomExit exit in room.exits)
			{
				Assert.Same(room, exit.room);
				if (exit.destination != null)
				{
					joined++;
					Assert.Same(exit, exit.destination.destination);
					Assert.True(Vector3.Distance(exit.GetExitPosition(), exit.destination.transform.position) < 0.01f);
					Assert.True(Vector3.Distance(exit.destination.GetExitPosition(), exit.transform.position) < 0.01f);
				}
				Assert.Equal(exit.destination == null, exit.deadEndWall.activeSelf);
			}
			// Rooms off the main path are harder.
			Assert.Equal(room.isMainPath, room.difficultyBonus == 0f);
		}
		Assert.True(joined >= 8);

		// One entrance and one exit room, the exit reachable from the entrance.
		Room entrance = Assert.Single(rooms, r => r.contextTags == "entrance");
		Room exit_room = Assert.Single(rooms, r => r.contextTags == "exit");
		Assert.Contains(exit_room, Reachable(entrance));

		// The player stands at the entrance, in the entrance room.
		Player player = Globals.GetInstance().GetPlayer();
		Assert.Same(entrance, dungeon.GetRoomAtPosition(player.transform.position));
		Assert.Same(entrance, dungeon.currentRoom);

		// The camera's room shows; a room beyond the ones next to it is culled.
		Assert.True(entrance.GetVisibility());
		Assert.Contains(rooms, r => !r.GetVisibility() && !entrance.adjacentRooms.Contains(r));

		// Each room's walls take a material from the floor's wall set.
		Assert.NotEmpty(Object.FindObjectsOfType<RoomWall>());
		foreach (RoomWall wall in Object.FindObjectsOfType<RoomWall>())
		{
			Assert.Equal("Brick", wall.GetComponent<MeshRenderer>().sharedMaterials[1].name);
		}
	}

	/// <summary>
	/// The rooms here have no textured walls: a wall takes its set from the dungeon random when it
	/// starts, so on a floor whose generation gives frames back, the layout would depend on the
	/// machine's speed.
	/// </summary>
	[Fact]
	public void SameSeedGivesTheSameFloor()
	{
		StartGeneratedFloor(10, false);
		string first = Layout(LoadGeneratedFloor(11));
		string again = Layout(LoadGeneratedFloor(11));
		string other = Layout(LoadGeneratedFloor(12));

		Assert.Equal(first, again);
		Assert.NotEqual(first, other);
	}

	[Fact]
	public void HandBuiltLevelWakesItsRoomsAndPlacesThePlayer()
	{
		Dungeon dungeon = NewLevel();
		dungeon.GetLevelType().levelBounds = new Bounds(Vector3.zero, new Vector3(100f, 20f, 100f));
		// The level's spawn point is at (0, 1, 0).
		Room room = MakeRoom(dungeon.gameObject, "hall", false, 2, 2);
		room.transform.position = new Vector3(-4f, 0f, -4f);
		int initialized = 0;
		int started = 0;
		bool room_woke = false;
		dungeon.AddLevelInitializeCallback(() => initialized++);
		dungeon.AddLevelStartCallback(() => started++);
		room.AddRoomActivationCallback(() => room_woke = true);

		RunUntilStarted(dungeon);

		Assert.Equal(1, initialized);
		Assert.Equal(1, started);
		Assert.True(room_woke);
		Player player = Globals.GetInstance().GetPlayer();
		Assert.True(Vector3.Distance(Vector3.zero, new Vector3(player.transform.position.x, 0f, player.transform.position.z)) < 0.01f);
		Assert.Same(room, dungeon.GetRoomAtPosition(player.transform.position));
		Assert.Same(room, dungeon.currentRoom);
		Assert.Equal(-20f, dungeon.GetLevelBottom(), 3);
		// No hunter on this level: no countdown.
		Assert.Equal(0f, dungeon.timeUntilHunted);
		// Late callbacks run at once.
		dungeon.AddLevelStartCallback(() => started++);
		Assert.Equal(2, started);
	}

	/// <summary>A room made invisible turns off what culls with it, and back on when it shows again.</summary>
	[Fact]
	public void AnInvisibleRoomCullsItsLamps()
	{
		Dungeon dungeon = NewLevel();
		Room room = MakeRoom(dungeon.gameObject, "cellar", false, 2, 2);
		room.transform.position = new Vector3(20f, 0f, 20f);
		GameObject lamp = MakeChild(room.gameObject, "Lamp");
		lamp.transform.localPosition = new Vector3(2f, 1f, 2f);
		lamp.AddComponent<DisableOnCull>();
		RunUntilStarted(dungeon);
		Assert.True(lamp.activeSelf);

		room.visible = false;
		EngineHost.RunFrame();
		Assert.False(lamp.activeSelf);
		room.visible = true;
		EngineHost.RunFrame();
		Assert.True(lamp.activeSelf);
	}

	[Fact]
	public void HunterComesWhenTheHuntTimeRunsOut()
	{
		EngineHost.onSceneLoad = name =>
		{
			Program.OnSceneLoad(name);
			GameObject hunter = new GameObject("Hunter");
			hunter.SetActive(false);
			Object.FindObjectOfType<LevelType>().hunter = hunter.AddComponent<Enemy>();
			Object.FindObjectOfType<Dungeon>().huntDelay = 30f;
		};
		Application.LoadLevel("Cooler 1");
		EngineHost.RunFrame();
		Dungeon dungeon = RunUntilStarted(Object.FindObjectOfType<Dungeon>());
		Assert.True(dungeon.timeUntilHunted > 29f);

		EngineHost.RunFrames(40, 0.5f);
		Assert.Equal(10f, dungeon.timeUntilHunted, 0);
		Assert.Null(dungeon.GetHunterInstance());

		for (int i = 0; i < 30 && dungeon.GetHunterInstance() == null; i++)
		{
			EngineHost.RunFrame(0.5f);
		}
		Enemy hunter = dungeon.GetHunterInstance();
		Assert.NotNull(hunter);
		Assert.Equal(0f, dungeon.timeUntilHunted);
		Assert.True(Vector3.Distance(dungeon.GetSpawnPosition() + Vector3.up * 1.5f, hunter.transform.position) < 0.01f);
		Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Text>(), text => text.text == "You are being hunted!");
		EngineHost.RunFrames(10, 0.5f);
		Assert.Single(Resources.FindObjectsOfTypeAll<Enemy>(), enemy => enemy.name == "Hunter(Clone)");
	}

	[Fact]
	public void EnemiesInHarderRoomsAreUpgraded()
	{
		Globals globals = Globals.GetInstance();
		ModItem spikes = new GameObject("Spikes").AddComponent<ModItem>();
		spikes.itemTags = "mod";
		spikes.mod = spikes.gameObject.AddComponent<EquipmentModification>();
		globals.items.Add(spikes);
		Dungeon dungeon = NewLevel();
		Room room = MakeRoom(dungeon.gameObject, "arena", false, 2, 2);
		room.transform.position = new Vector3(40f, 0f, 40f);
		RunUntilStarted(dungeon);
		room.difficultyBonus = 60f;
		Enemy enemy = MakeHuman<Enemy>("Grunt", new Vector3(44f, 1f, 44f));
		BaseArmor vest = MakeArmor("Vest");
		enemy.Equip(vest);
		float max_hp = enemy.GetMaxHP();

		globals.GetDungeonRandom().SetSeed(3);
		dungeon.GetLevelType().ProcessEnemy(enemy);

		// The room's points went on a mod from the item list, health and the like, and show in
		// the name.
		Assert.Contains(spikes.mod, vest.GetMods());
		Assert.True(enemy.GetMaxHP() > max_hp);
		Assert.Equal(enemy.GetMaxHP(), enemy.currentHP);
		Assert.EndsWith(" Grunt", enemy.characterName);
	}

	[Fact]
	public void ChestLootFollowsTheFloorLevel()
	{
		Globals globals = Globals.GetInstance();
		globals.level = 4;
		BaseItem fresh = MakeItem("Fresh Food", "food", 4);
		BaseItem old = MakeItem("Old Food", "food", 1);
		BaseItem canned = MakeItem("Canned Food", "food,canned", 4);
		BaseItem gun = MakeItem("Gun", "weapon", 4);
		globals.items.AddRange(new BaseItem[] { fresh, old, canned, gun });
		Dungeon dungeon = RunUntilStarted(NewLevel());
		Assert.Equal(4, dungeon.GetDungeonLevel());

		globals.GetDungeonRandom().SetSeed(5);
		GameObject box = new GameObject("Box");
		box.SetActive(false);
		Chest chest = box.AddComponent<Chest>();
		chest.requiredTags = "food,!canned";
		chest.itemCount = new IntRange(40, 40);
		Container container = box.AddComponent<Container>();
		box.SetActive(true);

		// Items of the floor's level come up far more often than older ones.
		Assert.Equal(0, container.GetItemCount(canned));
		Assert.Equal(0, container.GetItemCount(gun));
		Assert.True(container.GetItemCount(fresh) >= 30, "fresh: " + container.GetItemCount(fresh));
		Assert.True(container.GetItemCount(old) <= 10, "old: " + container.GetItemCount(old));
		Assert.Equal(40, container.GetItemCount(fresh) + container.GetItemCount(old));
	}

	/// <summary>
	/// Loads the next floor with its layout seed set, as a seeded run does.
	/// </summary>
	static Dungeon LoadGeneratedFloor(int seed)
	{
		Dungeon dungeon = null;
		EngineHost.onSceneLoad = name => dungeon = BuildGeneratedFloor(false);
		Globals.GetInstance().GetDungeonRandom().SetSeed(seed);
		Application.LoadLevel("Cooler 1");
		EngineHost.RunFrame();
		return RunUntilStarted(dungeon);
	}

	static BaseArmor MakeArmor(string name)
	{
		BaseArmor armor = new GameObject(name).AddComponent<BaseArmor>();
		armor.equipSlot = EquipSlot.Torso;
		return armor;
	}

	static BaseItem MakeItem(string name, string tags, float level)
	{
		BaseItem item = MakeItem(name, tags);
		item.defaultItemLevel = level;
		return item;
	}

	static string Layout(Dungeon dungeon)
	{
		List<string> rooms = new List<string>();
		foreach (Room room in Object.FindObjectsOfType<Room>())
		{
			rooms.Add(room.name + room.transform.position + room.transform.eulerAngles.y);
		}
		rooms.Sort();
		return string.Join("\n", rooms);
	}

	static bool OnStep(float value, float step)
	{
		return Mathf.Abs(value / step - Mathf.Round(value / step)) < 0.001f;
	}

	static HashSet<Room> Reachable(Room start)
	{
		HashSet<Room> seen = new HashSet<Room> { start };
		Queue<Room> queue = new Queue<Room>();
		queue.Enqueue(start);
		while (queue.Count > 0)
		{
			foreach (RoomExit exit in queue.Dequeue().exits)
			{
				if (exit.destination != null && seen.Add(exit.destination.room))
				{
					queue.Enqueue(exit.destination.room);
				}
			}
		}
		return seen;
	}

	/// <summary>
	/// A level with one generated floor: its floor type takes the entrance room and the room pool
	/// from a template; the rooms are inactive templates in the scene.
	/// </summary>
	static Dungeon StartGeneratedFloor(int seed, bool walls = true)
	{
		Globals.GetInstance().GetDungeonRandom().SetSeed(seed);
		return RunUntilStarted(BuildGeneratedFloor(walls));
	}

	static Dungeon BuildGeneratedFloor(bool walls)
	{
		GameObject templates = new GameObject("Room Templates");
		templates.SetActive(false);
		Material brick = new Material(Shader.Find("Standard"));
		brick.name = "Brick";
		WallTextureDefinition wall_set = new GameObject("Brick Walls").AddComponent<WallTextureDefinition>();
		wall_set.transform.parent = templates.transform;
		wall_set.frontMaterials = new List<Material> { brick };

		FloorTypeTemplate template = new GameObject("Floor Template").AddComponent<FloorTypeTemplate>();
		template.transform.parent = templates.transform;
		template.floorType = NewFloorType();
		template.floorType.entranceRoom = MakeRoom(templates, "entrance", walls, 1, 1, 0, 180);
		template.floorType.rooms.Add(MakeRoom(templates, "corridor", walls, 1, 2, 180, 0));
		template.floorType.rooms.Add(MakeRoom(templates, "hall", walls, 2, 2, 0, 90, 180, 270));
		template.floorType.rooms.Add(MakeRoom(templates, "exit", walls, 1, 1, 180));
		template.floorType.rooms.Add(MakeRoom(templates, "dead_end", walls, 1, 1, 180));
		template.floorType.wallTextureDefinitions.Add(wall_set);

		Dungeon dungeon = NewLevel();
		// The player arrives at the generated entrance, not at the level's spawn point.
		Object.DestroyImmediate(dungeon.transform.Find("Spawn Point").gameObject);
		LevelType level_type = dungeon.GetLevelType();
		level_type.dynamicLevelBounds = true;
		level_type.floorTypes.Add(NewFloorType());
		level_type.floorTypes[0].template = template;
		level_type.floorTypes[0].floorComplexity = 2;
		return dungeon;
	}

	static Dungeon RunUntilStarted(Dungeon dungeon)
	{
		for (int i = 0; i < 200 && !dungeon.IsLevelStarted(); i++)
		{
			EngineHost.RunFrame();
		}
		Assert.True(dungeon.IsLevelStarted());
		EngineHost.RunFrames(2);
		return dungeon;
	}

	/// <summary>
	/// The level scene's root, as the start program builds it; it starts on the next frame.
	/// </summary>
	static Dungeon NewLevel()
	{
		return ((GameObject)Object.Instantiate(Resources.Load("Level"))).GetComponent<Dungeon>();
	}

	static FloorType NewFloorType()
	{
		FloorType floor_type = new FloorType();
		floor_type.rooms = new List<Room>();
		floor_type.monsters = new List<Enemy>();
		floor_type.computerTopics = new List<Topic>();
		floor_type.wallTextureDefinitions = new List<WallTextureDefinition>();
		floor_type.randomObjectPool = new List<SpawnableItem>();
		return floor_type;
	}

	/// <summary>
	/// A room of width by length cells with an exit at the centre of a boundary cell for each
	/// facing given (0 = forward, on the far row; 90 = right; 180 = back, on the near row;
	/// 270 = left), each with a dead-end wall, and with walls one wall to be textured.
	/// </summary>
	static Room MakeRoom(GameObject parent, string tags, bool walls, int width, int length, params float[] facings)
	{
		GameObject room_object = new GameObject(tags);
		room_object.transform.parent = parent.transform;
		Room room = room_object.AddComponent<Room>();
		room.contextTags = tags;
		room.roomWidth = width;
		room.roomLength = length;
		float unit = Dungeon.gridUnit;
		foreach (float facing in facings)
		{
			Vector3 cell = new Vector3(0.5f, 0f, 0.5f);
			if (facing == 0f)
			{
				cell.z = length - 0.5f;
			}
			else if (facing == 90f)
			{
				cell.x = width - 0.5f;
			}
			GameObject exit_object = new GameObject("Exit " + facing);
			exit_object.transform.parent = room_object.transform;
			exit_object.transform.localPosition = cell * unit;
			exit_object.transform.localRotation = Quaternion.Euler(0f, facing, 0f);
			RoomExit exit = exit_object.AddComponent<RoomExit>();
			exit.roomCombineChance = 0f;
			exit.deadEndWall = new GameObject("Dead End");
			exit.deadEndWall.transform.parent = exit_object.transform;
		}
		if (walls)
		{
			GameObject wall = new GameObject("Wall");
			wall.transform.parent = room_object.transform;
			wall.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { null, null };
			wall.AddComponent<RoomWall>().frontMaterialIndex = 1;
		}
		return room;
	}
}

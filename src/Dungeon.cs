using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The level controller: every level scene holds one. Its Start runs the level's life: the level
/// type is initialized, the layout is generated (procedural floors) or read from the scene, the
/// rooms are populated, the area's save data is applied, the player is placed at the spawn
/// position, then the level initializes and, one frame later, starts.
/// Layout: rooms sit on a grid of gridUnit cells. A RoomExit sits at the centre of one of its
/// room's boundary cells, facing out, so its GetExitPosition is the centre of the neighbouring
/// cell; two exits join when each one's exit position is the other's position.
/// </summary>
public class Dungeon : MonoBehaviour
{
	public delegate void Callback();

	/// <summary>
	/// Size of one grid cell in world units.
	/// </summary>
	public static float gridUnit = 4.0f;

	/// <summary>
	/// While set, the player takes no damage (scripted scenes).
	/// </summary>
	public static bool isInControlledScene = false;

	/// <summary>
	/// More active enemies than this at once halve the AI think rate.
	/// </summary>
	protected const int _maxUnthrottledAI = 10;

	/// <summary>
	/// The hunted warning plays when this many seconds are left.
	/// </summary>
	protected const float _huntWarningTime = 60.0f;

	/// <summary>
	/// The level counts as bottomless this far below its bounds.
	/// </summary>
	protected const float _levelBottomMargin = 10.0f;

	/// <summary>
	/// Seconds of generation before the layout coroutine gives a frame back.
	/// </summary>
	protected const float _maxExecutionTime = 0.1f;

	public LevelType levelType;

	public HUD hud;
	public IngameMenu ingameMenu;
	public CharacterCreator characterCreator;
	public ConversationTopicHandler conversationTopicHandler;
	public ComputerTopicHandler computerTopicHandler;
	public ScriptedSequenceTopicHandler scriptedSequenceTopicHandler;

	/// <summary>
	/// Seconds the player has on a floor with a hunter before it arrives.
	/// </summary>
	public float huntDelay = 600.0f;

	public Dungeon.Callback onLevelInitialize;
	public Dungeon.Callback onLevelStart;
	public Dungeon.Callback onSpaceChanged;

	/// <summary>
	/// The room the player is in; set for the length of a call by code that asks for a room's
	/// difficulty (level generation, BoozeBottle).
	/// </summary>
	public Room currentRoom;
	public Room cameraContainingRoom;

	public float timeUntilHunted = 0.0f;
	public bool spawnedEnemies = false;
	public int alerts = 0;
	public int activeAI = 0;

	/// <summary>
	/// The save data already applied to an object in this level, so no data is applied twice.
	/// </summary>
	public List<SaveableData> loadedSaveData = new List<SaveableData>();

	protected int _dungeonLevel;
	protected bool _levelInitialized = false;
	protected bool _levelStarted = false;
	protected AudioClip _music;
	protected string _space = string.Empty;
	protected Enemy _hunterInstance;
	protected Bounds _levelBounds;
	protected bool _spawnFound = false;
	protected Vector3 _spawnPosition;
	protected Quaternion _spawnRotation;

	protected List<Saveable> _saveables = new List<Saveable>();
	protected List<BaseCullable> _cullables = new List<BaseCullable>();
	protected List<AINode> _aiNodes = new List<AINode>();
	protected List<CharacterInteractPoint> _characterInteractPoints = new List<CharacterInteractPoint>();

	// Level generation.
	protected RoomExit _entrance;
	protected List<RoomExit> _openExits = new List<RoomExit>();
	protected List<Room> _rooms = new List<Room>();
	protected int _roomCount;
	protected int _layoutComplexity = 1;
	protected bool _disableHunter = false;
	protected bool _layoutGenerated = false;
	protected Dictionary<Vector3, Room> _occupiedSpaces = new Dictionary<Vector3, Room>();
	protected float _lastYieldTime;

	#region Level life

	public void Awake()
	{
		// The floor number is fixed when the level loads; Globals.level is raised before the next
		// load while this level still runs.
		_dungeonLevel = Globals.GetInstance().level;
		if (levelType == null)
		{
			levelType = GetComponentInChildren<LevelType>();
		}
	}

	public void Start()
	{
		StartCoroutine(_RunLevel());
	}

	protected IEnumerator _RunLevel()
	{
		Globals globals = Globals.GetInstance();

		GetLevelType().Initialize();

		_lastYieldTime = Time.realtimeSinceStartup;
		yield return StartCoroutine(GenerateLayout());

		_SetupRooms();
		_levelBounds = _CalculateLevelBounds();

		// The player exists before the rooms are populated, because enemy upgrades read its
		// attributes; Globals makes one when there is none.
		Player player = globals.GetPlayer();

		_FindSpawn(out _spawnPosition, out _spawnRotation);
		_spawnFound = true;

		List<LayoutRandomizer> randomizers = new List<LayoutRandomizer>(FindObjectsOfType<LayoutRandomizer>());
		foreach (LayoutRandomizer randomizer in randomizers)
		{
			randomizer.OnRandomizeLayout();
		}

		_PopulateRooms();

		foreach (LayoutRandomizer randomizer in randomizers)
		{
			if (randomizer != null)
			{
				randomizer.Finalize();
			}
		}

		_aiNodes = new List<AINode>(FindObjectsOfType<AINode>());
		_characterInteractPoints = new List<CharacterInteractPoint>(FindObjectsOfType<CharacterInteractPoint>());

		_LoadSaveData();

		// Characters kept from the last level (the player, companions) still point at the old
		// dungeon.
		foreach (BaseCharacter character in FindObjectsOfType<BaseCharacter>())
		{
			if (character.GetLevel() != this)
			{
				character.ResetDungeon();
			}
		}

		_PlacePlayer(player);
		if (hud != null)
		{
			hud.SetPlayer(player);
		}

		_levelInitialized = true;
		if (onLevelInitialize != null)
		{
			onLevelInitialize();
		}

		// One frame passes so that objects made during initialization run their Start first.
		yield return null;

		_StartLevel();
	}

	/// <summary>
	/// Music, mood, area name, hunt timer and start cutscene, then the level start callbacks.
	/// </summary>
	protected void _StartLevel()
	{
		Globals globals = Globals.GetInstance();
		LevelType level_type = GetLevelType();

		// Music set while loading (a cutscene, an animation) is kept.
		if (_music == null)
		{
			_music = level_type.GetMusic();
		}

		if (!level_type.useSceneEnvironmentalLighting)
		{
			SetMood(level_type);
		}

		if (level_type.visitedFlag != string.Empty)
		{
			globals.AddKey(level_type.visitedFlag);
		}

		if (!_disableHunter && level_type.GetHunter() != null)
		{
			timeUntilHunted = huntDelay;
		}
		else
		{
			timeUntilHunted = 0.0f;
		}

		_ActivateStartRooms();

		if (hud != null)
		{
			hud.ShowAreaName(level_type.GetAreaName(GetDungeonLevel()), level_type.levelSubname);
		}

		// The level's own start cutscene goes first; cutscenes started from onLevelStart give way
		// to an active one.
		Cutscene start_cutscene = level_type.GetStartCutscene();
		if (start_cutscene != null && globals.cutscene != null && !globals.cutscene.IsActive())
		{
			globals.cutscene.LoadCutscene(start_cutscene);
			globals.cutscene.Play();
		}

		_levelStarted = true;
		if (onLevelStart != null)
		{
			onLevelStart();
		}

		// The door the player came through was only for this arrival.
		if (globals.GetPlayer() != null)
		{
			globals.GetPlayer().exitIdentifier = string.Empty;
		}

		// Journal entries queued while loading are shown now.
		QuestManager quest_manager = FindObjectOfType<QuestManager>();
		if (quest_manager != null && quest_manager.journalUpdateEntries != null && quest_manager.journalUpdateEntries.Count > 0)
		{
			ShowJournalUpdateEntries();
		}
	}

	/// <summary>
	/// Generated floors wake the spawn room (and the rooms combined with it); the others behind
	/// doors wake when their door opens. Levels built by hand have no generated doors, so all of
	/// their rooms wake.
	/// </summary>
	protected void _ActivateStartRooms()
	{
		if (_layoutGenerated)
		{
			Room spawn_room = GetRoomAtPosition(GetSpawnPosition());
			if (spawn_room == null && _rooms.Count > 0)
			{
				spawn_room = _rooms[0];
			}
			if (spawn_room != null)
			{
				spawn_room.Activate();
			}
		}
		else
		{
			foreach (Room room in _rooms)
			{
				room.Activate();
			}
		}
	}

	public void Update()
	{
		if (!_levelStarted)
		{
			return;
		}

		Player player = Globals.GetInstance().GetPlayer();
		if (player != null)
		{
			Room room = GetRoomAtPosition(player.transform.position);
			if (room != null && room != currentRoom)
			{
				room.Activate();
			}
			currentRoom = room;
		}

		if (Camera.main != null)
		{
			cameraContainingRoom = GetRoomAtPosition(Camera.main.transform.position);
		}
		foreach (Room room in _rooms)
		{
			room.UpdateVisibility();
		}

		// The in-game menu runs while the player's logic is paused by it.
		if (ingameMenu != null)
		{
			ingameMenu.Think();
		}

		// The character creator runs while it is open (pages, orbit camera).
		if (characterCreator != null && characterCreator.IsActive())
		{
			characterCreator.Think();
		}

		_UpdateHunt();
	}

	public void LateUpdate()
	{
		if (!_levelInitialized)
		{
			return;
		}

		// Moving cullables follow the room they are in.
		for (int i = _cullables.Count - 1; i >= 0; i--)
		{
			BaseCullable cullable = _cullables[i];
			if (cullable == null)
			{
				_cullables.RemoveAt(i);
				continue;
			}
			if (cullable.NeedsUpdateFromPosition())
			{
				cullable.UpdateCullRoomFromPosition();
			}
		}
	}

	/// <summary>
	/// Runs the callback now if the level is already initialized, otherwise when it initializes.
	/// </summary>
	public void AddLevelInitializeCallback(Dungeon.Callback callback)
	{
		if (_levelInitialized)
		{
			callback();
			return;
		}

		onLevelInitialize += callback;
	}

	/// <summary>
	/// Runs the callback now if the level has already started, otherwise when it starts.
	/// </summary>
	public void AddLevelStartCallback(Dungeon.Callback callback)
	{
		if (_levelStarted)
		{
			callback();
			return;
		}

		onLevelStart += callback;
	}

	public bool IsLevelInitialized()
	{
		return _levelInitialized;
	}

	public bool IsLevelStarted()
	{
		return _levelStarted;
	}

	#endregion

	#region Player and spawn

	/// <summary>
	/// Puts the player (and through SnapToFloor its companions) at the spawn position.
	/// </summary>
	protected void _PlacePlayer(Player player)
	{
		if (player == null)
		{
			return;
		}

		player.transform.position = _spawnPosition;
		player.lookDirection = _spawnRotation;
		player.lastPosition = _spawnPosition;
		// Companions left behind with the old scene are gone.
		player.PruneCompanions();
		player.SnapToFloor();

		// The player takes the camera, as at the end of a cutscene.
		MainCamera main_camera = Globals.GetInstance().GetMainCamera();
		if (!player.IsControllingCamera())
		{
			main_camera.transform.parent = player.transform;
			main_camera.CheckParentChange();
		}
	}

	/// <summary>
	/// Found once the layout is done and kept for the whole level.
	/// </summary>
	public Vector3 GetSpawnPosition()
	{
		if (_spawnFound)
		{
			return _spawnPosition;
		}

		Vector3 position;
		Quaternion rotation;
		_FindSpawn(out position, out rotation);
		return position;
	}

	/// <summary>
	/// The door named by the player's exitIdentifier wins, then a SpawnPoint, then the entrance
	/// exit (facing into its room), then the dungeon itself.
	/// </summary>
	protected void _FindSpawn(out Vector3 position, out Quaternion rotation)
	{
		Player player = Globals.GetInstance().GetPlayer();
		if (player != null && player.exitIdentifier != string.Empty)
		{
			foreach (AreaDoor door in FindObjectsOfType<AreaDoor>())
			{
				if (door.identifier == player.exitIdentifier)
				{
					position = door.GetSpawnPosition();
					// The spawn spot is in front of the door, so the player faces away from it.
					Vector3 direction = position - door.transform.position;
					direction.y = 0.0f;
					rotation = direction != Vector3.zero ? Quaternion.LookRotation(direction) : door.transform.rotation;
					return;
				}
			}
		}

		SpawnPoint spawn_point = FindObjectOfType<SpawnPoint>();
		if (spawn_point != null)
		{
			position = spawn_point.transform.position;
			rotation = spawn_point.transform.rotation;
			return;
		}

		if (_entrance != null)
		{
			position = _entrance.transform.position;
			rotation = Quaternion.LookRotation(-_entrance.transform.forward);
			return;
		}

		position = transform.position;
		rotation = transform.rotation;
	}

	#endregion

	#region Level information

	public LevelType GetLevelType()
	{
		return levelType;
	}

	public int GetDungeonLevel()
	{
		return _dungeonLevel;
	}

	public string GetLevelName()
	{
		return GetLevelName(GetDungeonLevel());
	}

	public string GetLevelName(int dungeon_level)
	{
		return GetLevelType().GetLevelName(dungeon_level);
	}

	/// <summary>
	/// The difficulty of the room being worked on: its bonus plus the player's DIFFICULTY_BONUS.
	/// Outside any room it is 0.
	/// </summary>
	public float GetCurrentRoomDifficulty()
	{
		if (currentRoom == null)
		{
			return 0.0f;
		}

		return currentRoom.GetDifficultyBonus();
	}

	/// <summary>
	/// The floor number, plus the current room's difficulty when include_room is set, times
	/// multiplier (Globals.enemyDifficultyBonus or lootDifficultyBonus).
	/// </summary>
	public float GetCurrentDifficultyLevel(bool include_room = true, float multiplier = 1.0f)
	{
		float level = GetDungeonLevel();
		if (include_room)
		{
			level += GetCurrentRoomDifficulty();
		}
		return level * multiplier;
	}

	/// <summary>
	/// Lowest point of the level bounds less a margin; without bounds the level has no bottom.
	/// </summary>
	public float GetLevelBottom()
	{
		if (_levelBounds.size == Vector3.zero)
		{
			return float.NegativeInfinity;
		}

		return _levelBounds.min.y - _levelBottomMargin;
	}

	/// <summary>
	/// Generated floors are bounded by their rooms, other levels by the level type's bounds.
	/// </summary>
	protected Bounds _CalculateLevelBounds()
	{
		LevelType level_type = GetLevelType();
		if (level_type.dynamicLevelBounds && _rooms.Count > 0)
		{
			Bounds bounds = _rooms[0].GetBounds();
			for (int i = 1; i < _rooms.Count; i++)
			{
				bounds.Encapsulate(_rooms[i].GetBounds());
			}
			return bounds;
		}

		return level_type.levelBounds;
	}

	/// <summary>
	/// A random Buzz for this level, weighted by each buff's level class against the floor; a roll
	/// in [0, 1) picks it, or UnityEngine.Random when the roll is negative. Buzzes the player
	/// already has at their stack cap are left out.
	/// </summary>
	public BaseBuff GetLevelBuzz(Player player, float roll = -1.0f)
	{
		if (roll < 0.0f)
		{
			roll = Random.value;
		}
		float level = GetCurrentDifficultyLevel(false) * GetLevelType().buffLevelMultiplier;
		return _PickLevelBuff(BaseBuff.BuffType.Buzz, level, roll, player);
	}

	/// <summary>
	/// A random Hangover for the current room's difficulty, drawn with the dungeon random.
	/// </summary>
	public BaseBuff GetLevelBooze()
	{
		float level = GetCurrentDifficultyLevel() * GetLevelType().buffLevelMultiplier;
		return _PickLevelBuff(BaseBuff.BuffType.Hangover, level, Globals.GetInstance().GetDungeonRandom().value, null);
	}

	protected BaseBuff _PickLevelBuff(BaseBuff.BuffType buff_type, float level, float roll, Player player)
	{
		List<BaseBuff> buffs = new List<BaseBuff>();
		List<float> weights = new List<float>();
		float total_weight = 0.0f;
		foreach (BaseBuff buff in Globals.GetInstance().gameBuffs)
		{
			if (buff == null || buff.buffType != buff_type)
			{
				continue;
			}
			if (player != null && buff.maxStacks > 0 && player.GetBuffLevel(buff) >= buff.maxStacks)
			{
				continue;
			}
			float weight = buff.GetWeightForLevel(level);
			if (weight <= 0.0f)
			{
				continue;
			}
			buffs.Add(buff);
			weights.Add(weight);
			total_weight += weight;
		}

		if (buffs.Count == 0)
		{
			return null;
		}

		float value = roll * total_weight;
		for (int i = 0; i < buffs.Count; i++)
		{
			value -= weights[i];
			if (value <= 0.0f)
			{
				return buffs[i];
			}
		}
		return buffs[buffs.Count - 1];
	}

	/// <summary>
	/// A random item prefab having every comma-separated tag, weighted by the item's spawn weight
	/// and drawn with the dungeon random; null when none fits.
	/// </summary>
	public BaseItem GetRandomItem(string tags)
	{
		WeightedTable<BaseItem> table = new WeightedTable<BaseItem>();
		foreach (BaseItem item in Util.FilterTaggedList(Globals.GetInstance().GetItems(), tags))
		{
			if (item.GetWeight() > 0.0f)
			{
				table.AddItem(item);
			}
		}

		if (table.Count == 0)
		{
			return null;
		}

		return table.GetRandom(Globals.GetInstance().GetDungeonRandom());
	}

	public List<AINode> GetAINodes()
	{
		return _aiNodes;
	}

	public List<CharacterInteractPoint> GetCharacterInteractPoints()
	{
		return _characterInteractPoints;
	}

	public bool DoesAINeedsThrottle()
	{
		return activeAI > _maxUnthrottledAI;
	}

	#endregion

	#region Hunter

	public Enemy GetHunterInstance()
	{
		return _hunterInstance;
	}

	/// <summary>
	/// Once a hunter is on the level the countdown is over.
	/// </summary>
	public void SetHunterInstance(Enemy hunter)
	{
		_hunterInstance = hunter;
		if (hunter != null)
		{
			timeUntilHunted = 0.0f;
		}
	}

	/// <summary>
	/// Counts the hunt down in game time; at zero the level type's hunter comes in at the spawn
	/// position.
	/// </summary>
	protected void _UpdateHunt()
	{
		if (timeUntilHunted <= 0.0f || Globals.GetInstance().GetLogicPaused())
		{
			return;
		}

		float previous_time = timeUntilHunted;
		timeUntilHunted -= Time.deltaTime;

		if (previous_time > _huntWarningTime && timeUntilHunted <= _huntWarningTime && hud != null)
		{
			Globals.GetInstance().PlayGlobalSound(hud.huntedWarningSound, "important_notification");
		}

		if (timeUntilHunted <= 0.0f)
		{
			timeUntilHunted = 0.0f;
			_SpawnHunter();
		}
	}

	protected void _SpawnHunter()
	{
		if (_hunterInstance != null)
		{
			return;
		}

		Enemy hunter_prefab = GetLevelType().GetHunter();
		if (hunter_prefab == null)
		{
			return;
		}

		GameObject hunter_object = Instantiate(hunter_prefab.gameObject) as GameObject;
		hunter_object.transform.position = GetSpawnPosition() + Vector3.up * 1.5f;
		SetHunterInstance(hunter_object.GetComponent<Enemy>());

		if (hud != null)
		{
			Globals.GetInstance().PlayGlobalSound(hud.huntedSound, "important_notification");
			hud.AddCombatMessage("You are being hunted!");
		}
	}

	#endregion

	#region Sound and space

	public AudioClip GetMusic()
	{
		return _music;
	}

	/// <summary>
	/// Replaces the level's music and tells the level music sources.
	/// </summary>
	public void SetLevelMusic(AudioClip music)
	{
		_music = music;
		foreach (LevelMusicSource source in FindObjectsOfType<LevelMusicSource>())
		{
			source.UpdateMusic();
		}
	}

	/// <summary>
	/// Applies a level type's ambient light and fog.
	/// </summary>
	public void SetMood(LevelType level_type)
	{
		if (level_type == null)
		{
			return;
		}

		RenderSettings.ambientSkyColor = level_type.skyColor;
		RenderSettings.ambientIntensity = level_type.ambientIntensity;
		RenderSettings.fogColor = level_type.GetFogColor();
	}

	public string GetSpace()
	{
		return _space;
	}

	public void SetSpace(string space)
	{
		_space = space;
		if (onSpaceChanged != null)
		{
			onSpaceChanged();
		}
	}

	/// <summary>
	/// Shows the first queued journal entry: new, completed and failed requests in the journal
	/// banner, progress in the quest tracker. When it is done, the entry leaves the queue and the
	/// next one shows.
	/// </summary>
	public void ShowJournalUpdateEntries()
	{
		List<JournalUpdateEntry> entries = QuestManager.GetInstance().journalUpdateEntries;
		if (entries.Count == 0 || hud == null)
		{
			return;
		}

		JournalUpdateEntry entry = entries[0];
		// The quest of an entry queued on the last level may have gone with it: nothing shows, and
		// the next entry takes its turn.
		if (entry.questState.GetQuest() == null)
		{
			_OnJournalUpdateEntryShown();
			return;
		}
		if (entry.entryType <= JournalUpdateEntry.JournalUpdateEntryType.QuestFailed)
		{
			string heading = "New Request";
			if (entry.entryType == JournalUpdateEntry.JournalUpdateEntryType.QuestCompleted)
			{
				heading = "Request Completed";
			}
			else if (entry.entryType == JournalUpdateEntry.JournalUpdateEntryType.QuestFailed)
			{
				heading = "Request Failed";
			}
			hud.journalUpdate.Show(heading, entry.questState.GetQuest().questName, entry.entryType);
			hud.journalUpdate.GetAnimation().onAnimationEnd += _OnJournalUpdateEntryShown;
		}
		else
		{
			hud.questTracker.Show(entry.questState, entry.entryType, _OnJournalUpdateEntryShown);
		}
	}

	protected void _OnJournalUpdateEntryShown()
	{
		List<JournalUpdateEntry> entries = QuestManager.GetInstance().journalUpdateEntries;
		if (entries.Count > 0)
		{
			entries.RemoveAt(0);
		}
		if (entries.Count > 0)
		{
			ShowJournalUpdateEntries();
		}
	}

	#endregion

	#region Saveables and cullables

	/// <summary>
	/// Links a saveable to this level and its saved state.
	/// </summary>
	public void RegisterSaveable(Saveable saveable)
	{
		saveable.Initialize(this);
	}

	public void AddToSaveables(Saveable saveable)
	{
		if (!_saveables.Contains(saveable))
		{
			_saveables.Add(saveable);
		}
	}

	public void RemoveFromSaveables(Saveable saveable)
	{
		_saveables.Remove(saveable);
	}

	public List<Saveable> GetSaveables()
	{
		return _saveables;
	}

	public Saveable GetSaveableByIdentifier(string identifier)
	{
		foreach (Saveable saveable in _saveables)
		{
			if (saveable != null && saveable.identifierName == identifier)
			{
				return saveable;
			}
		}
		return null;
	}

	/// <summary>
	/// Only live objects in play take part in saving; Saveable also runs in the editor.
	/// </summary>
	public bool IsSaveableValid(Saveable saveable)
	{
		return saveable != null && Application.isPlaying;
	}

	/// <summary>
	/// Levels whose type names a saveable area keep their objects' state in that area.
	/// </summary>
	public bool IsSaveableArea()
	{
		return GetSaveableAreaName() != string.Empty;
	}

	public string GetSaveableAreaName()
	{
		string area_name = GetLevelType().GetSaveableAreaName(GetDungeonLevel());
		if (area_name == null)
		{
			return string.Empty;
		}
		return area_name;
	}

	/// <summary>
	/// Registers the saveables in the scene, then brings back every object saved in this area,
	/// inside one deserialize pass.
	/// </summary>
	protected void _LoadSaveData()
	{
		Globals globals = Globals.GetInstance();
		bool was_deserializing = globals.isDeserializing;
		globals.isDeserializing = true;

		foreach (Saveable saveable in FindObjectsOfType<Saveable>())
		{
			if (!saveable.IsInitialized())
			{
				RegisterSaveable(saveable);
			}
		}

		if (IsSaveableArea())
		{
			List<SaveableData> area_data = new List<SaveableData>(globals.GetAreaSaveData(GetSaveableAreaName()).data);
			foreach (SaveableData data in area_data)
			{
				if (!data.destroyed)
				{
					data.Deserialize(this);
				}
			}
		}

		// Objects with saved state outside the area lists still get it back.
		foreach (Saveable saveable in new List<Saveable>(_saveables))
		{
			if (saveable != null && !saveable.loadedData && saveable.identifierName != string.Empty && globals.saveData.ContainsKey(saveable.identifierName))
			{
				globals.saveData[saveable.identifierName].Deserialize(this);
			}
		}

		globals.isDeserializing = was_deserializing;
	}

	public void RegisterCullable(BaseCullable cullable)
	{
		if (!_cullables.Contains(cullable))
		{
			_cullables.Add(cullable);
		}
	}

	public void UnregisterCullable(BaseCullable cullable)
	{
		_cullables.Remove(cullable);
	}

	#endregion

	#region Rooms

	/// <summary>
	/// The room whose grid cell holds the position, looking one cell down and up when the
	/// position is near a floor or a ceiling.
	/// </summary>
	public Room GetRoomAtPosition(Vector3 position)
	{
		Vector3 grid_position = GetGridPosition(position);
		Room room;
		if (_occupiedSpaces.TryGetValue(grid_position, out room) && room != null)
		{
			return room;
		}
		if (_occupiedSpaces.TryGetValue(grid_position - Vector3.up, out room) && room != null)
		{
			return room;
		}
		if (_occupiedSpaces.TryGetValue(grid_position + Vector3.up, out room) && room != null)
		{
			return room;
		}
		return null;
	}

	/// <summary>
	/// Grid cell of a position: x and z are cell indices, y is the floor index.
	/// </summary>
	public Vector3 GetGridPosition(Vector3 position)
	{
		return new Vector3(Mathf.FloorToInt(position.x / gridUnit), Mathf.RoundToInt(position.y / gridUnit), Mathf.FloorToInt(position.z / gridUnit));
	}

	public virtual bool SpotOccupied(Vector3 position)
	{
		return _occupiedSpaces.ContainsKey(GetGridPosition(position));
	}

	/// <summary>
	/// Rooms placed in the scene by hand join the generated ones, with their exits and grid cells.
	/// </summary>
	protected void _SetupRooms()
	{
		foreach (Room room in FindObjectsOfType<Room>())
		{
			if (_rooms.Contains(room))
			{
				continue;
			}
			_RegisterRoom(room);
		}
		// Each room is a culling sector, set up once its place and bounds are final.
		foreach (Room room in _rooms)
		{
			room.SetupSectors();
		}
	}

	protected void _RegisterRoom(Room room)
	{
		room.exits = new List<RoomExit>(room.GetComponentsInChildren<RoomExit>(true));
		foreach (RoomExit exit in room.exits)
		{
			exit.room = room;
		}
		foreach (Vector3 space in room.GetOccupiedSpaces())
		{
			_occupiedSpaces[GetGridPosition(space)] = room;
		}
		_rooms.Add(room);
	}

	/// <summary>
	/// Fills the rooms: guaranteed obstacle hints always spawn, the others on an even roll;
	/// monster spawn points spawn outside the player's spawn room.
	/// </summary>
	protected void _PopulateRooms()
	{
		SeededRandom random = Globals.GetInstance().GetDungeonRandom();
		Room spawn_room = GetRoomAtPosition(GetSpawnPosition());
		int enemies_before = FindObjectsOfType<Enemy>().Length;

		foreach (Room room in _rooms)
		{
			currentRoom = room;

			foreach (ObstacleSpawnHint hint in room.GetComponentsInChildren<ObstacleSpawnHint>())
			{
				if (!hint.occupied && (hint.guaranteed || random.value < 0.5f))
				{
					hint.Spawn();
				}
			}

			if (room == spawn_room)
			{
				continue;
			}

			foreach (MonsterSpawnPoint spawn_point in room.GetComponentsInChildren<MonsterSpawnPoint>())
			{
				spawn_point.Spawn();
			}
		}
		currentRoom = null;

		spawnedEnemies = FindObjectsOfType<Enemy>().Length > enemies_before;
	}

	#endregion

	#region Level generation

	/// <summary>
	/// Lays out a procedural floor from the level type: a quest's rooms when a quest replaces this
	/// floor, otherwise the entrance room, a main path ending in the exit room, extra rooms and
	/// dead ends. Levels without a floor type are built by hand and keep their scene.
	/// </summary>
	public virtual IEnumerator GenerateLayout()
	{
		Globals.GetInstance().GetDungeonRandom().Reseed();

		FloorType floor_type = GetLevelType().GetFloorType(GetDungeonLevel());
		if (floor_type == null)
		{
			yield break;
		}

		Room entry_room = null;
		List<Room> quest_rooms = _GetQuestFloorRooms();

		if (quest_rooms.Count > 0)
		{
			// Quest rooms are placed in list order, each from an open exit of the previous one.
			RoomExit prev_exit = null;
			foreach (Room quest_room in quest_rooms)
			{
				List<Room> required_rooms = new List<Room>();
				required_rooms.Add(quest_room);
				Room placed_room = PlaceRoom(prev_exit, required_rooms, true);
				if (placed_room == null)
				{
					break;
				}

				if (entry_room == null)
				{
					entry_room = placed_room;
					_SetEntrance(entry_room);
				}

				List<RoomExit> open_exits = _GetOpenExits(placed_room, false);
				if (open_exits.Count == 0)
				{
					break;
				}
				prev_exit = open_exits[0];
			}

			// Quest floors run without the hunter.
			_disableHunter = true;
		}
		else
		{
			_layoutComplexity = GetLevelType().GetFloorComplexity();

			Debug.Log("Dungeon layout seed is: " + Globals.GetInstance().GetDungeonRandom().seed);

			Room entrance_room = GetLevelType().GetEntranceRoom();
			if (entrance_room != null)
			{
				List<Room> room_pool = new List<Room>();
				room_pool.Add(entrance_room);
				entry_room = PlaceRoom(null, room_pool, true);
			}
			else
			{
				entry_room = PlaceRoom(null, "entrance", true);
			}

			if (entry_room == null)
			{
				Debug.LogError("No entrance room.");
				yield break;
			}

			_SetEntrance(entry_room);

			if (!floor_type.GetEntranceRoomOnly())
			{
				// The main path runs from the entrance room and ends in the exit room.
				List<Room> main_path = new List<Room>();
				main_path.Add(entry_room);
				int main_path_length = 2 + _layoutComplexity * 2;
				for (int i = 0; i < main_path_length; i++)
				{
					yield return StartCoroutine(YieldOnLongExecution());

					Room placed_room = _ExtendPath(main_path[main_path.Count - 1], _GetRoomPoolWithTags(_SplitTags("!dead_end,!entrance,!exit,!cap")));
					if (placed_room == null)
					{
						break;
					}
					main_path.Add(placed_room);
				}

				// The exit room goes at the end of the path, or as near the end as it fits.
				List<Room> exit_pool = new List<Room>();
				Room exit_room = GetLevelType().GetExitRoom();
				if (exit_room != null)
				{
					exit_pool.Add(exit_room);
				}
				else
				{
					exit_pool = _GetRoomPoolWithTags(_SplitTags("exit"));
				}

				Room placed_exit = null;
				for (int i = main_path.Count - 1; i >= 0 && placed_exit == null; i--)
				{
					placed_exit = _ExtendPath(main_path[i], exit_pool);
				}
				if (placed_exit == null)
				{
					Debug.LogError("No exit room.");
				}

				// Tries 15 extra rooms per complexity step from random open exits. A failed
				// placement still uses up a try.
				_roomCount = 0;
				for (int i = 0; i < _layoutComplexity * 15; i++)
				{
					yield return StartCoroutine(YieldOnLongExecution());

					if (_openExits.Count == 0)
					{
						break;
					}
					RoomExit source_exit = Globals.GetInstance().GetDungeonRandom().GetRandom(_openExits);

					List<string> required_tags = new List<string>();
					required_tags.Add("!dead_end");
					required_tags.Add("!entrance");
					required_tags.Add("!exit");
					required_tags.Add("!cap");
					if (PlaceRoom(source_exit, required_tags, false) != null)
					{
						_roomCount++;
					}
				}

				// Exits left open are closed with dead-end rooms where one fits.
				foreach (RoomExit exit in new List<RoomExit>(_openExits))
				{
					yield return StartCoroutine(YieldOnLongExecution());

					if (exit.destination == null && exit != _entrance)
					{
						PlaceRoom(exit, "dead_end", false);
					}
				}
			}
		}

		// Walks the layout from the entrance and the entry room.
		for (int i = 0; i < _rooms.Count; i++)
		{
			_rooms[i].processed = false;
		}

		if (_entrance != null)
		{
			ProcessExit(_entrance);
		}
		ProcessRoom(entry_room);
	}

	/// <summary>
	/// Gives a frame back when generation has run for a while; otherwise ends at once.
	/// </summary>
	public IEnumerator YieldOnLongExecution()
	{
		if (Time.realtimeSinceStartup - _lastYieldTime > _maxExecutionTime)
		{
			yield return null;
			_lastYieldTime = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// The rooms of an in-progress quest step that replaces floors with all of this level's tags.
	/// </summary>
	protected List<Room> _GetQuestFloorRooms()
	{
		List<Room> quest_rooms = new List<Room>();
		foreach (Quest quest in QuestManager.GetInstance().GetInProgressQuests())
		{
			QuestStep step = QuestManager.GetInstance().GetQuestState(quest).GetCurrentStep();
			if (step == null || !step.isFloorReplacement)
			{
				continue;
			}

			bool tags_match = true;
			foreach (string tag in step.floorReplacementTags.Split(','))
			{
				if (!GetLevelType().GetDungeonTags().Contains(tag.Trim().ToLower()))
				{
					tags_match = false;
					break;
				}
			}

			if (tags_match)
			{
				quest_rooms.AddRange(step.questRooms);
				break;
			}
		}
		return quest_rooms;
	}

	/// <summary>
	/// Rooms that bring their own SpawnPoint need no entrance; otherwise the entry room's
	/// overriding exit, or a random open main-path exit, becomes the entrance.
	/// </summary>
	protected void _SetEntrance(Room entry_room)
	{
		if (FindObjectsOfType<SpawnPoint>().Length > 0)
		{
			return;
		}

		RoomExit entrance = null;
		foreach (RoomExit exit in entry_room.exits)
		{
			if (exit.overrideRoomEntrance)
			{
				entrance = exit;
				break;
			}
		}

		if (entrance == null)
		{
			entrance = Globals.GetInstance().GetDungeonRandom().GetRandom(_GetOpenExits(entry_room, true));
		}

		if (entrance == null)
		{
			return;
		}

		ConnectExits(entrance, null);
		MarkEntrance(entrance);
	}

	/// <summary>
	/// Places a room from the pool on an open exit of the given room, trying its exits from a
	/// random one onwards.
	/// </summary>
	protected Room _ExtendPath(Room room, List<Room> room_pool)
	{
		List<RoomExit> exits = _GetOpenExits(room, true);
		if (exits.Count == 0)
		{
			return null;
		}

		int first = Globals.GetInstance().GetDungeonRandom().Range(0, exits.Count);
		for (int i = 0; i < exits.Count; i++)
		{
			Room placed_room = PlaceRoom(exits[(first + i) % exits.Count], room_pool, true);
			if (placed_room != null)
			{
				return placed_room;
			}
		}
		return null;
	}

	protected List<RoomExit> _GetOpenExits(Room room, bool main_path_only)
	{
		List<RoomExit> exits = new List<RoomExit>();
		foreach (RoomExit exit in room.exits)
		{
			if (exit.destination != null || exit == _entrance || !_openExits.Contains(exit))
			{
				continue;
			}
			if (main_path_only && !exit.mainPath)
			{
				continue;
			}
			exits.Add(exit);
		}
		return exits;
	}

	protected List<string> _SplitTags(string tags)
	{
		List<string> tag_list = new List<string>();
		foreach (string tag in tags.Split(','))
		{
			tag_list.Add(tag.Trim());
		}
		return tag_list;
	}

	protected List<Room> _GetRoomPoolWithTags(List<string> required_tags)
	{
		List<Room> room_pool = new List<Room>();
		foreach (Room room in GetLevelType().GetRoomPool())
		{
			if (room != null && room.HasTag(required_tags))
			{
				room_pool.Add(room);
			}
		}
		return room_pool;
	}

	public Room PlaceRoom(RoomExit source_exit, string required_tags, bool main_path)
	{
		return PlaceRoom(source_exit, _SplitTags(required_tags), main_path);
	}

	public Room PlaceRoom(RoomExit source_exit, List<string> required_tags, bool main_path)
	{
		return PlaceRoom(source_exit, _GetRoomPoolWithTags(required_tags), main_path);
	}

	/// <summary>
	/// Picks rooms from the pool by weight with the dungeon random until one fits: with no source
	/// exit at the dungeon's position, otherwise joined to the source exit through one of its own
	/// exits that can connect. Returns the placed room, or null.
	/// </summary>
	public Room PlaceRoom(RoomExit source_exit, List<Room> room_pool, bool main_path)
	{
		SeededRandom random = Globals.GetInstance().GetDungeonRandom();

		WeightedTable<Room> table = new WeightedTable<Room>();
		foreach (Room room in room_pool)
		{
			if (room != null && !table.items.Contains(room) && _CanPlaceRoom(room))
			{
				table.AddItem(room);
			}
		}

		while (table.Count > 0)
		{
			Room candidate = table.GetRandom(random);
			table.RemoveItem(candidate);

			if (source_exit == null)
			{
				if (_RoomFits(candidate, transform.position, Quaternion.identity))
				{
					return _InstantiateRoom(candidate, transform.position, Quaternion.identity, null, -1, main_path);
				}
				continue;
			}

			RoomExit[] candidate_exits = candidate.GetComponentsInChildren<RoomExit>(true);
			if (candidate_exits.Length == 0)
			{
				continue;
			}

			Quaternion candidate_rotation = Quaternion.Inverse(candidate.transform.rotation);
			int first = random.Range(0, candidate_exits.Length);
			for (int i = 0; i < candidate_exits.Length; i++)
			{
				int index = (first + i) % candidate_exits.Length;
				RoomExit candidate_exit = candidate_exits[index];
				if (candidate_exit.notARoomEntrance || !source_exit.CanConnect(candidate_exit))
				{
					continue;
				}

				// Turns the room so this exit faces the source exit, on a quarter turn, and moves
				// it so this exit stands in the cell beyond the source exit.
				Vector3 local_position = candidate_rotation * (candidate_exit.transform.position - candidate.transform.position);
				Quaternion local_rotation = candidate_rotation * candidate_exit.transform.rotation;
				Quaternion rotation = Quaternion.LookRotation(-source_exit.transform.forward) * Quaternion.Inverse(local_rotation);
				rotation = Quaternion.Euler(0.0f, Mathf.Round(rotation.eulerAngles.y / 90.0f) * 90.0f, 0.0f);
				Vector3 position = source_exit.GetExitPosition() - rotation * local_position;

				if (_RoomFits(candidate, position, rotation))
				{
					return _InstantiateRoom(candidate, position, rotation, source_exit, index, main_path);
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Required dungeon tags and flags must hold and the instance cap must not be reached.
	/// </summary>
	protected bool _CanPlaceRoom(Room room)
	{
		if (!string.IsNullOrEmpty(room.requiredDungeonTags))
		{
			foreach (string tag in room.requiredDungeonTags.Split(','))
			{
				if (!GetLevelType().HasDungeonTag(tag))
				{
					return false;
				}
			}
		}

		if (!string.IsNullOrEmpty(room.requiredFlags) && !Globals.GetInstance().HasKey(room.requiredFlags))
		{
			return false;
		}

		if (room.maxInstanceCount >= 0)
		{
			int count = 0;
			foreach (Room placed_room in _rooms)
			{
				if (placed_room.GetPrefab() == room.GetPrefab())
				{
					count++;
				}
			}
			if (count >= room.maxInstanceCount)
			{
				return false;
			}
		}

		return true;
	}

	protected bool _RoomFits(Room room, Vector3 position, Quaternion rotation)
	{
		foreach (Vector3 space in room.GetOccupiedSpaces(position, rotation))
		{
			if (SpotOccupied(space))
			{
				return false;
			}
		}
		return true;
	}

	protected Room _InstantiateRoom(Room prefab, Vector3 position, Quaternion rotation, RoomExit source_exit, int exit_index, bool main_path)
	{
		GameObject room_object = Instantiate(prefab.gameObject) as GameObject;
		room_object.transform.parent = transform;
		room_object.transform.position = position;
		room_object.transform.rotation = rotation;

		Room room = room_object.GetComponent<Room>();
		room.prefab = prefab.GetPrefab();
		room.isMainPath = main_path;
		_RegisterRoom(room);
		_layoutGenerated = true;

		foreach (RoomExit exit in room.exits)
		{
			exit.destination = null;
			_openExits.Add(exit);
		}

		if (source_exit != null)
		{
			room.depth = source_exit.room.depth + 1;
			ConnectExits(source_exit, room.exits[exit_index]);
		}

		return room;
	}

	/// <summary>
	/// Joins two exits (or closes one, when the other is null) and takes them off the open list.
	/// </summary>
	public void ConnectExits(RoomExit first_exit, RoomExit second_exit)
	{
		if (first_exit != null)
		{
			first_exit.destination = second_exit;
			_openExits.Remove(first_exit);
		}

		if (second_exit != null)
		{
			second_exit.destination = first_exit;
			_openExits.Remove(second_exit);
		}

		if (first_exit != null && second_exit != null && first_exit.room != null && second_exit.room != null)
		{
			if (!first_exit.room.adjacentRooms.Contains(second_exit.room))
			{
				first_exit.room.adjacentRooms.Add(second_exit.room);
			}
			if (!second_exit.room.adjacentRooms.Contains(first_exit.room))
			{
				second_exit.room.adjacentRooms.Add(first_exit.room);
			}
		}
	}

	/// <summary>
	/// The player arrives at the entrance: a SpawnPoint is put there, facing into the room.
	/// </summary>
	public void MarkEntrance(RoomExit entrance)
	{
		if (entrance == null)
		{
			return;
		}

		_entrance = entrance;

		GameObject marker = new GameObject("Entrance");
		marker.transform.parent = entrance.room != null ? entrance.room.transform : transform;
		marker.transform.position = entrance.transform.position;
		marker.transform.rotation = Quaternion.LookRotation(-entrance.transform.forward);
		marker.AddComponent<SpawnPoint>();
	}

	/// <summary>
	/// Walks the layout breadth first from the given room, numbering each room's depth and
	/// processing every exit once.
	/// </summary>
	public void ProcessRoom(Room first_room)
	{
		if (first_room == null)
		{
			return;
		}

		Queue<Room> rooms = new Queue<Room>();
		first_room.processed = true;
		rooms.Enqueue(first_room);

		while (rooms.Count > 0)
		{
			Room room = rooms.Dequeue();
			foreach (RoomExit exit in room.exits)
			{
				if (exit.destination != null && exit.destination.room != null && !exit.destination.room.processed)
				{
					Room next_room = exit.destination.room;
					next_room.processed = true;
					next_room.depth = room.depth + 1;
					rooms.Enqueue(next_room);
				}

				if (!exit.processed)
				{
					ProcessExit(exit);
				}
			}
		}
	}

	/// <summary>
	/// An open exit shows its dead-end wall. A joined exit shows its door frame; the deeper of two
	/// rooms off the main path gets the off-path difficulty bonus; the rooms either combine into
	/// one space (roomCombineChance, interior exits, or no door prefab) or get a door between them.
	/// </summary>
	public virtual Door ProcessExit(RoomExit source_exit)
	{
		RoomExit dest_exit = source_exit.destination;
		source_exit.processed = true;

		if (dest_exit == null)
		{
			_SetExitOpen(source_exit, false);
			return null;
		}

		dest_exit.processed = true;
		_SetExitOpen(source_exit, true);
		_SetExitOpen(dest_exit, true);

		Room source_room = source_exit.room;
		Room dest_room = dest_exit.room;

		if (!source_room.isMainPath || !dest_room.isMainPath)
		{
			Room inner = dest_room;
			if (dest_room.depth < source_room.depth)
			{
				inner = source_room;
			}
			inner.difficultyBonus += Globals.GetInstance().offPathDifficultyBonus;
		}

		GameObject door_prefab = GetLevelType().doorPrefab;
		bool combine = Globals.GetInstance().GetDungeonRandom().value < source_exit.roomCombineChance;
		if (door_prefab == null || combine || source_exit.isInteriorExit || dest_exit.isInteriorExit)
		{
			// Combined rooms wake together.
			if (!source_room.connectedRooms.Contains(dest_room))
			{
				source_room.connectedRooms.Add(dest_room);
			}
			if (!dest_room.connectedRooms.Contains(source_room))
			{
				dest_room.connectedRooms.Add(source_room);
			}
			return null;
		}

		GameObject door_object = Instantiate(door_prefab) as GameObject;
		door_object.transform.parent = source_room.transform;
		door_object.transform.position = (source_exit.transform.position + dest_exit.transform.position) * 0.5f;
		door_object.transform.rotation = source_exit.transform.rotation;

		Door door = door_object.GetComponent<Door>();
		door.Initialize(source_exit, dest_exit);
		source_exit.door = door;
		dest_exit.door = door;
		return door;
	}

	protected void _SetExitOpen(RoomExit exit, bool connected)
	{
		if (exit.deadEndWall != null)
		{
			exit.deadEndWall.SetActive(!connected);
		}
		if (exit.doorDecoration != null)
		{
			exit.doorDecoration.SetActive(connected);
		}
	}

	#endregion
}

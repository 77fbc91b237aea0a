using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MoonSharp.Interpreter;
using Newtonsoft.Json;
using Steamworks;

/// <summary>
/// Game-wide singleton that lives across scene loads: the player, level loading, story keys,
/// world time, saving, the item and buff registries, global sounds and settings, and the infinite
/// Cooler / courier run modes.
/// </summary>
[MoonSharpUserData]
public class Globals : MonoBehaviour
{
	public delegate void Callback();

	public enum WeatherType
	{
		WEATHER_CLEAR,
		WEATHER_RAIN,
		WEATHER_SNOW,
		WEATHER_FOG
	}

	/// <summary>
	/// The shared containers that crafting stations and converters can draw from.
	/// </summary>
	public enum SpecialContainers
	{
		None,
		Stash,
		CourierBox,
		CourierRunBox,
		LostItems
	}

	/// <summary>
	/// The footstep sounds played on one physic material.
	/// </summary>
	[Serializable]
	public class FootstepDefinition
	{
		public PhysicMaterial material;
		public List<AudioClip> sounds;
	}

	/// <summary>
	/// Everything a save file holds. Saveable data keeps its object identity between saveData and
	/// the area lists, so the file is written with references preserved.
	/// </summary>
	public class GameSaveData
	{
		public double worldTime;
		public double playTime;
		public int level;
		public int itemLossIdentifier;
		public List<string> gameKeys;
		public List<string> globalBuffs;
		public List<string> learnedRecipes;
		public Dictionary<string, SaveableData> saveData;
		public Dictionary<string, AreaSaveData> areaSaveData;
		public BaseCharacter.CharacterSaveData player;
		public QuestManager.QuestSaveData quests;
		public Container.InventorySaveData globalContainer;
		public Container.InventorySaveData courierBox;
		public Container.InventorySaveData courierRunBox;
		public Container.InventorySaveData lostItems;
	}

	protected const string SaveFileName = "savegame";
	protected const string SaveFileExtension = "json";
	protected const string CourierRunPrefsKey = "last_courier_run";

	protected static Globals _instance;
	public static bool isQuitting = false;
	public static bool globalsInitialized = false;

	[Header("Scene Systems")]
	public PopupManager popup;
	public PauseMenu pauseMenu;
	public CaptionsDisplay captions;
	public CutsceneManager cutscene;
	public LoadingScreen loadingScreen;
	public Radio radio;
	public MusicToggle musicToggle;
	public Image fadePanel;
	public CanvasGroup skipCutsceneText;
	public AudioMixer worldSoundMixer;
	public AudioMixer musicMixer;
	public AudioListener audioListener;
	public MainCamera mainCamera;
	public GameObject listenerTarget;
	public Texture rampTexture;

	[Header("Events")]
	public Callback onKeysChanged;
	public Callback onGlobalBuffsChanged;
	public Callback onLoadNewLevel;
	public Callback onDungeonLevelStarted;
	public Action<Player> onPlayerSet;
	public Action<Player> onPlayerUnset;

	[Header("Progress")]
	public Dictionary<string, bool> gameKeys = new Dictionary<string, bool>();
	public double worldTime = 0.0;
	public float worldTimeMultiplier = 1.0f;
	public double playTime = 0.0;
	public int level = 1;
	public int score = 0;
	public int kills = 0;
	[NonSerialized]
	public bool isDeserializing = false;
	[NonSerialized]
	public bool isResetting = false;
	public Dictionary<string, SaveableData> saveData = new Dictionary<string, SaveableData>();
	public Dictionary<string, AreaSaveData> areaSaveData = new Dictionary<string, AreaSaveData>();

	/// <summary>
	/// World seconds each spell of weather lasts.
	/// </summary>
	[Header("Weather")]
	public float weatherDuration = 4.0f * 60.0f * 60.0f;
	/// <summary>
	/// Share of the weather spells that are clear.
	/// </summary>
	public float clearWeatherChance = 0.5f;

	[Header("Items")]
	public List<BaseItem> items = new List<BaseItem>();
	public BaseItem currency;
	public BaseItem lockpickItem;
	public EquipmentModification importantMod;
	public int itemLossIdentifier = 0;
	public Container globalContainer;
	public Container courierBox;
	public Container courierRunBox;
	public Container lostItems;
	public int courierSlotLimit = 5;
	/// <summary>
	/// One icon per item category, in the order of BaseItem.ItemCategory.
	/// </summary>
	public List<Sprite> itemCategoryIcons = new List<Sprite>();
	public List<CraftingRecipe> recipes = new List<CraftingRecipe>();
	public List<CraftingRecipe> startingRecipes = new List<CraftingRecipe>();
	public List<CraftingRecipe> learnedRecipes = new List<CraftingRecipe>();
	public List<CharacterCustomization> customizationOverrides = new List<CharacterCustomization>();
	public List<MaterialDefinition> materialDefinitions = new List<MaterialDefinition>();
	public List<FootstepDefinition> footstepDefinitions = new List<FootstepDefinition>();

	[Header("Buffs and Attributes")]
	public List<BaseBuff> gameBuffs = new List<BaseBuff>();
	public List<Condition> modConditions = new List<Condition>();
	public List<CharacterAttribute> globalAttributes = new List<CharacterAttribute>();
	public List<AttributeCap> attributeCaps = new List<AttributeCap>();

	[Header("Expressions")]
	public ExpressionField damageDealtExpression = new ExpressionField();
	public ExpressionField criticalDamageExpression = new ExpressionField();
	public ExpressionField damageReceivedExpression = new ExpressionField();
	public ExpressionField damageReducedExpression = new ExpressionField();
	public ExpressionField healingReceivedExpression = new ExpressionField();
	public ExpressionField appliedForceMultiplierExpression = new ExpressionField();
	public ExpressionField moveSpeedExpression = new ExpressionField();
	public ExpressionField footstepRadiusExpression = new ExpressionField();
	public ExpressionField weaponSpreadExpression = new ExpressionField();
	public ExpressionField shotCountExpression = new ExpressionField();
	public ExpressionField shotRateExpression = new ExpressionField();
	public ExpressionField fireRateExpression = new ExpressionField();
	public ExpressionField burstCountExpression = new ExpressionField();

	[Header("Difficulty")]
	public float enemyDifficultyBonus = 1.0f;
	public float lootDifficultyBonus = 1.0f;
	public float offPathDifficultyBonus = 1.0f;
	public bool noMonsters = false;
	public int maxSightChecksPerFrame = 4;

	[Header("Names")]
	public List<string> firstNames = new List<string>();
	public List<string> firstNamesFemale = new List<string>();
	public List<string> lastNames = new List<string>();
	/// <summary>
	/// Death messages; [VICTIM], [KILLER] and [KILLER'S] are replaced. A weapon class's own
	/// killStrings are used first.
	/// </summary>
	public List<string> killStrings = new List<string>();
	public List<string> loadScreenHints = new List<string>();

	[Header("Sounds")]
	public AudioClip errorSound;
	public AudioClip noticeSound;
	public AudioClip moveCursorSound;
	public AudioClip moveSliderSound;
	public AudioClip selectSound;
	public AudioClip openPopupSound;
	public AudioClip closePopupSound;
	public float soundFade = 1.0f;
	public float musicFade = 1.0f;
	public bool hideAllCaptions = false;
	public bool useNarrator = true;

	[Header("Colors")]
	public Color enemyColor = Color.red;
	public Color friendlyColor = Color.green;
	public Color neutralColor = Color.yellow;
	public Color equippedColor = Color.white;
	public Color unequippedColor = Color.gray;

	[Header("Layer Masks")]
	public LayerMask bulletLayerMask;
	public LayerMask entitiesLayerMask;
	public LayerMask orbitLayerMask;
	public LayerMask soundLayerMask;
	public LayerMask sightLayerMask;
	public LayerMask interactLayerMask;
	public LayerMask lightCullMask;

	[Header("Settings")]
	public float sensitivity = 2.5f;
	public float joystickSensitivityMultiplier = 100.0f;
	public bool invertY = false;
	public bool aimAssist = true;
	public bool ironSights = true;
	public bool viewBob = true;
	public bool critFrameHoldDisabled = false;
	public bool disableGamepad = false;
	public bool gamepadCameraToggleDisabled = false;
	public bool skipHomeCutscenes = false;
	public bool infiniteAmmo = false;
	public int hideCrosshairMode = 0;
	public bool desiredThirdPerson = false;
	public int fullscreenMode = 1;
	public float soundVolume = 1.0f;
	public float musicVolume = 1.0f;
	public List<GameResolution> gameResolutions = new List<GameResolution>();
	public int cursorUnlocks = 0;

	[Header("Modes")]
	public string infiniteCoolerLevel = "Infinite Cooler";
	public int infiniteCoolerSeedOverride = -1;
	public string buildNumber = "0";
	public string buildTime = string.Empty;

	protected bool _initialized = false;
	protected Player _player;
	protected Dungeon _dungeon;
	protected Dungeon _hookedDungeon;
	protected Dungeon _playerDungeon;
	protected Callback _loadCallback;
	protected BaseCharacter.CharacterSaveData _loadedPlayerData;
	protected SeededRandom _dungeonRandom = new SeededRandom();
	protected List<BaseBuff> _globalBuffs = new List<BaseBuff>();
	protected Dictionary<string, float> _factionAggro = new Dictionary<string, float>();
	protected Dictionary<string, float> _timeScales = new Dictionary<string, float>();
	protected float _freezeFrameTime = 0.0f;
	protected float _fieldOfView = 50.0f;
	protected int _sightCheckFrame = -1;
	protected int _sightChecks = 0;
	protected Dictionary<string, AudioSource> _soundChannels = new Dictionary<string, AudioSource>();
	protected Dictionary<BaseItem, Callback> _itemCountCallbacks = new Dictionary<BaseItem, Callback>();
	protected Dictionary<BaseItem, List<Func<BaseItem, bool>>> _itemLossCallbacks = new Dictionary<BaseItem, List<Func<BaseItem, bool>>>();
	protected Wenzil.Console.Console _console;
	protected bool _infiniteCooler = false;
	protected bool _courierRun = false;
	protected int _infiniteSeed = 0;
	protected bool _onlineMode = false;
	protected bool _hasServerTime = false;
	protected DateTime _serverTime;
	protected float _serverTimeReceivedAt;
	protected bool _courierRunAttempted = false;
	protected List<string> _loadedRecipeNames = new List<string>();

	#region Lifetime

	/// <summary>
	/// Finds the Globals object in the scene, or makes it from the "Globals" resource. It is kept
	/// across scene loads.
	/// </summary>
	public static Globals GetInstance()
	{
		if (_instance == null)
		{
			_instance = GameObject.FindObjectOfType<Globals>();
			if (_instance == null)
			{
				GameObject globals_object = GameObject.Instantiate(Resources.Load("Globals")) as GameObject;
				globals_object.name = "Globals";
				_instance = globals_object.GetComponent<Globals>();
			}
			_instance.Initialize();
		}
		return _instance;
	}

	public void Initialize()
	{
		if (_initialized)
		{
			return;
		}
		_initialized = true;
		DontDestroyOnLoad(gameObject);

		_LoadResourceLists();
		learnedRecipes = new List<CraftingRecipe>(startingRecipes);

		if (lostItems != null)
		{
			lostItems.onItemDirty += _OnLostItemDirty;
		}
		if (audioListener == null)
		{
			GameObject listener_object = new GameObject("Audio Listener");
			listener_object.transform.parent = transform;
			audioListener = listener_object.AddComponent<AudioListener>();
		}

		if (musicMixer != null)
		{
			// The music and the radio play through the music mixer, whose volume follows the
			// music option and musicFade.
			foreach (AudioSource source in GetComponentsInChildren<AudioSource>(true))
			{
				if (source.GetComponent<MusicSource>() != null || source.GetComponent<Radio>() != null)
				{
					source.outputAudioMixerGroup = musicMixer.FindMatchingGroups("Music")[0];
				}
			}
		}
		if (popup != null)
		{
			popup.Initialize();
		}
		if (pauseMenu != null)
		{
			pauseMenu.Initialize();
		}

		_StartConsole();

		globalsInitialized = true;

		ConfigManager.GetInstance().AddConfigUpdatedCallback(_OnConfigUpdated);

		_LoadGame();
		_CheckDungeon();
	}

	public void OnApplicationQuit()
	{
		isQuitting = true;
	}

	public void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			globalsInitialized = false;
		}
	}

	/// <summary>
	/// Clears every bit of progress: keys, saved objects, quests, buffs, recipes, aggro and the
	/// shared containers. With reset_player the player is destroyed, and a new one is made for the
	/// current level.
	/// </summary>
	public void Reset(bool reset_player)
	{
		isResetting = true;

		gameKeys.Clear();
		saveData.Clear();
		areaSaveData.Clear();
		_globalBuffs.Clear();
		learnedRecipes = new List<CraftingRecipe>(startingRecipes);
		_loadedRecipeNames.Clear();
		ResetFactionAggro();
		// Items cleared out of the boxes are thrown away, not tracked as lost, as when a save is
		// read.
		isDeserializing = true;
		globalContainer.Clear();
		courierBox.Clear();
		courierRunBox.Clear();
		lostItems.Clear();
		isDeserializing = false;
		QuestManager.GetInstance().Reset();
		level = 1;
		score = 0;
		kills = 0;
		_infiniteCooler = false;
		_courierRun = false;
		_loadedPlayerData = null;

		if (reset_player && _player != null)
		{
			Player old_player = _player;
			// The camera goes back to Globals before the player that holds it is destroyed.
			GetMainCamera().transform.parent = transform;
			SetPlayer(null);
			old_player.gameObject.SetActive(false);
			GameObject.Destroy(old_player.gameObject);
			_playerDungeon = null;
		}

		isResetting = false;

		if (onKeysChanged != null)
		{
			onKeysChanged();
		}
		if (onGlobalBuffsChanged != null)
		{
			onGlobalBuffsChanged();
		}
		_CheckDungeon();
	}

	/// <summary>
	/// Returns to the main menu. The game is saved first when it can be, and the saved state is
	/// read back once the menu has loaded, so nothing unsaved carries over.
	/// </summary>
	public void QuitGame()
	{
		if (pauseMenu != null && pauseMenu.IsActive())
		{
			pauseMenu.HidePauseMenu();
		}
		if (CanSave())
		{
			SaveGame();
		}
		LoadLevel("Main Menu", _ReloadAfterQuit, true);
	}

	protected void _ReloadAfterQuit()
	{
		Reset(true);
		_LoadGame();
	}

	/// <summary>
	/// The item prefabs under Resources/Items and the buffs under Resources/Buffs join the lists
	/// given in the prefab.
	/// </summary>
	protected void _LoadResourceLists()
	{
		foreach (UnityEngine.Object loaded in Resources.LoadAll("Items"))
		{
			GameObject item_object = loaded as GameObject;
			if (item_object != null && item_object.GetComponent<BaseItem>() != null && !items.Contains(item_object.GetComponent<BaseItem>()))
			{
				items.Add(item_object.GetComponent<BaseItem>());
			}
		}
		foreach (UnityEngine.Object loaded in Resources.LoadAll("Buffs"))
		{
			GameObject buff_object = loaded as GameObject;
			if (buff_object != null && buff_object.GetComponent<BaseBuff>() != null && !gameBuffs.Contains(buff_object.GetComponent<BaseBuff>()))
			{
				gameBuffs.Add(buff_object.GetComponent<BaseBuff>());
			}
		}
	}

	#endregion

	#region Frame

	public void Update()
	{
		if (!_initialized)
		{
			return;
		}
		if (_freezeFrameTime > 0.0f)
		{
			_freezeFrameTime -= Time.unscaledDeltaTime;
		}

		Time.timeScale = GetDesiredTimeScale();
		AudioListener.pause = GetWorldPaused();

		if (GetDungeon() != null && !GetLogicPaused())
		{
			worldTime += Time.deltaTime * worldTimeMultiplier;
			playTime += Time.deltaTime;
		}

		if (pauseMenu != null && !pauseMenu.IsActive() && !PhotoMode.IsActive() && GameInput.GetInstance().GetButtonDown("Pause") && pauseMenu.CanPause())
		{
			if (GetDungeon() != null && (GetDungeon().ingameMenu == null || !GetDungeon().ingameMenu.IsActive()) && (GetDungeon().characterCreator == null || !GetDungeon().characterCreator.IsActive()))
			{
				pauseMenu.ShowPauseMenu();
			}
		}

		UpdateCursorUnlock();

		if (worldSoundMixer != null)
		{
			worldSoundMixer.SetFloat("Volume", _LinearToDecibels(soundVolume * soundFade));
		}
		if (musicMixer != null)
		{
			musicMixer.SetFloat("Volume", _LinearToDecibels(musicVolume * musicFade));
		}

		_CheckDungeon();
	}

	/// <summary>
	/// The listener follows its target (the player's eyes), or the main camera without one.
	/// </summary>
	public void LateUpdate()
	{
		if (!_initialized)
		{
			return;
		}
		Transform target = null;
		if (listenerTarget != null)
		{
			target = listenerTarget.transform;
		}
		else if (GetMainCamera() != null)
		{
			target = GetMainCamera().transform;
		}
		if (target != null)
		{
			audioListener.transform.position = target.position;
			audioListener.transform.rotation = target.rotation;
		}
	}

	protected static float _LinearToDecibels(float volume)
	{
		return (float)Math.Log10(Mathf.Max(volume, 0.0001f)) * 20.0f;
	}

	#endregion

	#region Player and Dungeon

	public Player GetPlayer()
	{
		if (_player == null)
		{
			_CheckDungeon();
		}
		return _player;
	}

	public void SetPlayer(Player player)
	{
		if (_player == player)
		{
			return;
		}
		Player old_player = _player;
		_player = player;
		if (old_player != null && onPlayerUnset != null)
		{
			onPlayerUnset(old_player);
		}
		if (_player != null && onPlayerSet != null)
		{
			onPlayerSet(_player);
		}
	}

	public Dungeon GetDungeon()
	{
		if (_dungeon == null)
		{
			_dungeon = GameObject.FindObjectOfType<Dungeon>();
			if (_dungeon != null)
			{
				_CheckDungeon();
			}
		}
		return _dungeon;
	}

	/// <summary>
	/// A level starts when a new Dungeon shows up: the player is made for it if there is none (with
	/// the loaded save applied), and Globals listens for the level's start.
	/// </summary>
	protected void _CheckDungeon()
	{
		if (!_initialized || isQuitting || isResetting)
		{
			return;
		}
		Dungeon dungeon = GetDungeon();
		if (dungeon == null)
		{
			return;
		}
		if (_hookedDungeon != dungeon)
		{
			_hookedDungeon = dungeon;
			dungeon.AddLevelStartCallback(_OnDungeonLevelStarted);
		}
		if (_playerDungeon != dungeon)
		{
			_playerDungeon = dungeon;
			if (_player == null)
			{
				_CreatePlayer();
			}
		}
	}

	protected void _CreatePlayer()
	{
		SetPlayer(Player.CreateNewPlayer());
		_ApplyLoadedPlayerData();
	}

	/// <summary>
	/// The player's part of a save read from file is applied once, to the first player there is.
	/// </summary>
	protected void _ApplyLoadedPlayerData()
	{
		if (_player == null || _loadedPlayerData == null)
		{
			return;
		}
		BaseCharacter.CharacterSaveData player_data = _loadedPlayerData;
		_loadedPlayerData = null;
		isDeserializing = true;
		player_data.DeserializeData(_player);
		isDeserializing = false;
	}

	protected void _OnDungeonLevelStarted()
	{
		if (loadingScreen != null)
		{
			loadingScreen.Hide();
		}
		// The next level gets a fresh layout unless a seed is set before it loads.
		_dungeonRandom.Reseed();
		_ResolveLearnedRecipes();
		if (onDungeonLevelStarted != null)
		{
			onDungeonLevelStarted();
		}
	}

	public MainCamera GetMainCamera()
	{
		if (mainCamera == null)
		{
			mainCamera = GameObject.FindObjectOfType<MainCamera>();
		}
		return mainCamera;
	}

	public AudioListener GetAudioListener()
	{
		return audioListener;
	}

	public Wenzil.Console.Console GetConsole()
	{
		return _console;
	}

	/// <summary>
	/// References to the player (often its prefab) resolve to the live player.
	/// </summary>
	public BaseCharacter GetCharacter(BaseCharacter character)
	{
		if (character is Player)
		{
			return GetPlayer();
		}
		return character;
	}

	public GameObject GetGameObject(GameObject target)
	{
		if (target != null && target.GetComponent<Player>() != null)
		{
			return GetPlayer() != null ? GetPlayer().gameObject : null;
		}
		return target;
	}

	/// <summary>
	/// The target's topic actor starts the topic; without one it runs in the level's conversation
	/// view with no actor.
	/// </summary>
	public void StartTopic(GameObject target, Topic topic, BaseCharacter initiator)
	{
		if (topic == null)
		{
			return;
		}
		TopicActor actor = null;
		if (target != null)
		{
			actor = target.GetComponent<TopicActor>();
		}
		if (actor != null)
		{
			actor.StartTopic(topic, initiator);
		}
		else
		{
			GetDungeon().conversationTopicHandler.SetTopic(topic, null, initiator);
		}
	}

	#endregion

	#region Levels

	/// <summary>
	/// The living state of the level is written into its save data, listeners hear of the new
	/// level, and the scene loads at the end of the frame. on_loaded runs once it has loaded, before
	/// the new level starts.
	/// </summary>
	public void LoadLevel(string level_name, Callback on_loaded = null, bool show_loading_screen = false)
	{
		if (show_loading_screen && loadingScreen != null)
		{
			loadingScreen.Show();
		}
		_SerializeArea();
		if (onLoadNewLevel != null)
		{
			onLoadNewLevel();
		}
		// A view of this level (a conversation) may hold the camera: it goes back to the player,
		// or to Globals, so it isn't unloaded with the scene.
		GetMainCamera().transform.parent = GetPlayer() != null ? GetPlayer().transform : transform;
		_loadCallback = on_loaded;
		if (_infiniteCooler)
		{
			// Each floor of a seeded run has the same layout for everyone.
			_dungeonRandom.SetSeed(_infiniteSeed + level);
		}
		Application.LoadLevel(level_name);
	}

	public void OnLevelWasLoaded(int level_index)
	{
		_dungeon = null;
		if (loadingScreen == null || !loadingScreen.IsActive())
		{
			soundFade = 1.0f;
			musicFade = 1.0f;
		}
		if (_loadCallback != null)
		{
			Callback callback = _loadCallback;
			_loadCallback = null;
			callback();
		}
		_CheckDungeon();
		if (GetDungeon() == null && loadingScreen != null)
		{
			loadingScreen.Hide();
		}
	}

	/// <summary>
	/// All floors of a Cooler share its scene; the level counter picks the floor.
	/// </summary>
	public string GetLevelName()
	{
		return Application.loadedLevelName;
	}

	public void GoHome()
	{
		if (_infiniteCooler)
		{
			_EndInfiniteCooler();
		}
		level = 1;
		LoadLevel("Home", null, true);
	}

	public AreaSaveData GetAreaSaveData(string area_name)
	{
		AreaSaveData area;
		if (!areaSaveData.TryGetValue(area_name, out area))
		{
			area = new AreaSaveData();
			areaSaveData[area_name] = area;
		}
		return area;
	}

	public void RemoveSaveData(string identifier)
	{
		SaveableData data;
		if (saveData.TryGetValue(identifier, out data))
		{
			saveData.Remove(identifier);
			foreach (AreaSaveData area in areaSaveData.Values)
			{
				area.data.Remove(data);
			}
		}
	}

	public SeededRandom GetDungeonRandom()
	{
		return _dungeonRandom;
	}

	#endregion

	#region Keys

	/// <summary>
	/// keys is a comma-separated list; a name starting with '!' must be absent. Every name must
	/// match, and an empty string always passes.
	/// </summary>
	public bool HasKey(string keys)
	{
		if (keys == string.Empty)
		{
			return true;
		}
		foreach (string key_name in keys.Split(','))
		{
			string real_name = key_name.Trim();
			bool desired = true;
			if (real_name.Length > 0 && real_name[0] == '!')
			{
				desired = false;
				real_name = real_name.Remove(0, 1);
			}
			if (gameKeys.ContainsKey(real_name) != desired)
			{
				return false;
			}
		}
		return true;
	}

	public void AddKey(string key)
	{
		if (HasKey(key))
		{
			return;
		}
		gameKeys[key] = true;
		if (onKeysChanged != null)
		{
			onKeysChanged();
		}
	}

	public void RemoveKey(string key)
	{
		if (!HasKey(key))
		{
			return;
		}
		gameKeys.Remove(key);
		if (onKeysChanged != null)
		{
			onKeysChanged();
		}
	}

	#endregion

	#region Items

	public List<BaseItem> GetItems()
	{
		return items;
	}

	/// <summary>
	/// Puts one of every known item in the Stash.
	/// </summary>
	public void GiveAllItems()
	{
		foreach (BaseItem item in new List<BaseItem>(items))
		{
			globalContainer.AddItem(item, false);
		}
	}

	public Container GetSpecialContainer(SpecialContainers special_container)
	{
		switch (special_container)
		{
			case SpecialContainers.Stash:
				return globalContainer;
			case SpecialContainers.CourierBox:
				return courierBox;
			case SpecialContainers.CourierRunBox:
				return courierRunBox;
			case SpecialContainers.LostItems:
				return lostItems;
		}
		return null;
	}

	/// <summary>
	/// The courier box holds a base number of slots plus the player's COURIER_SLOTS attribute.
	/// </summary>
	public void UpdateCourierSlotLimit()
	{
		int slots = courierSlotLimit;
		if (GetPlayer() != null)
		{
			slots += (int)BaseEntity.EvaluateParam("[COURIER_SLOTS]", GetPlayer(), GetPlayer().GetContextTagQuery(), ParamEvalMode.Normal, null, null);
		}
		courierBox.slotLimit = slots;
	}

	public Sprite GetItemIcon(BaseItem item)
	{
		int index = (int)item.GetItemCategory();
		if (index >= 0 && index < itemCategoryIcons.Count)
		{
			return itemCategoryIcons[index];
		}
		return null;
	}

	/// <summary>
	/// The order the inventory lists and cycles through; Auto shows every item.
	/// </summary>
	protected static readonly BaseItem.ItemCategory[] _itemCategoryOrder = new BaseItem.ItemCategory[]
	{
		BaseItem.ItemCategory.Auto,
		BaseItem.ItemCategory.Weapon,
		BaseItem.ItemCategory.HeadArmor,
		BaseItem.ItemCategory.TorsoArmor,
		BaseItem.ItemCategory.LegArmor,
		BaseItem.ItemCategory.Outfit,
		BaseItem.ItemCategory.Accessory,
		BaseItem.ItemCategory.Ammo,
		BaseItem.ItemCategory.Consumable,
		BaseItem.ItemCategory.Mod,
		BaseItem.ItemCategory.Misc
	};

	public int CompareItemCategories(BaseItem.ItemCategory a, BaseItem.ItemCategory b)
	{
		return Array.IndexOf(_itemCategoryOrder, a).CompareTo(Array.IndexOf(_itemCategoryOrder, b));
	}

	public BaseItem.ItemCategory GetNextItemCategory(BaseItem.ItemCategory category)
	{
		int index = Array.IndexOf(_itemCategoryOrder, category) + 1;
		return _itemCategoryOrder[index % _itemCategoryOrder.Length];
	}

	public BaseItem.ItemCategory GetPreviousItemCategory(BaseItem.ItemCategory category)
	{
		int index = Array.IndexOf(_itemCategoryOrder, category);
		if (index <= 0)
		{
			index = _itemCategoryOrder.Length;
		}
		return _itemCategoryOrder[index - 1];
	}

	/// <summary>
	/// Called for each change of an item count in the player's inventory; the callbacks for that
	/// item's prefab run.
	/// </summary>
	public void OnItemCountChanged(BaseItem item)
	{
		Callback callback;
		if (_itemCountCallbacks.TryGetValue(item.GetPrefab(), out callback) && callback != null)
		{
			callback();
		}
	}

	public void AddItemCountChangeCallback(BaseItem item, Callback callback)
	{
		BaseItem prefab = item.GetPrefab();
		Callback callbacks;
		_itemCountCallbacks.TryGetValue(prefab, out callbacks);
		_itemCountCallbacks[prefab] = callbacks + callback;
	}

	public void RemoveItemCountChangeCallback(BaseItem item, Callback callback)
	{
		BaseItem prefab = item.GetPrefab();
		Callback callbacks;
		if (_itemCountCallbacks.TryGetValue(prefab, out callbacks))
		{
			_itemCountCallbacks[prefab] = callbacks - callback;
		}
	}

	public void AddItemLossCallback(BaseItem item, Func<BaseItem, bool> callback)
	{
		BaseItem prefab = item.GetPrefab();
		if (!_itemLossCallbacks.ContainsKey(prefab))
		{
			_itemLossCallbacks[prefab] = new List<Func<BaseItem, bool>>();
		}
		_itemLossCallbacks[prefab].Add(callback);
	}

	public void RemoveItemLossCallback(BaseItem item, Func<BaseItem, bool> callback)
	{
		BaseItem prefab = item.GetPrefab();
		if (_itemLossCallbacks.ContainsKey(prefab))
		{
			_itemLossCallbacks[prefab].Remove(callback);
		}
	}

	/// <summary>
	/// A lost item that reaches the lost items box is reported to the loss callbacks of its prefab;
	/// if any of them asks for it, the item is taken away for good.
	/// </summary>
	protected void _OnLostItemDirty(BaseItem item)
	{
		if (!lostItems.Contains(item))
		{
			return;
		}
		List<Func<BaseItem, bool>> callbacks;
		if (!_itemLossCallbacks.TryGetValue(item.GetPrefab(), out callbacks))
		{
			return;
		}
		bool remove_item = false;
		foreach (Func<BaseItem, bool> callback in new List<Func<BaseItem, bool>>(callbacks))
		{
			if (callback(item))
			{
				remove_item = true;
			}
		}
		if (remove_item)
		{
			lostItems.RemoveItem(item);
			item.CancelCleanup();
			GameObject.Destroy(item.gameObject);
		}
	}

	/// <summary>
	/// The starting recipes are always known, and saved recipe names are matched once the recipe
	/// is registered (mods register theirs after the save is read).
	/// </summary>
	protected void _ResolveLearnedRecipes()
	{
		foreach (CraftingRecipe recipe in startingRecipes)
		{
			LearnRecipe(recipe);
		}
		foreach (CraftingRecipe recipe in recipes)
		{
			if (_loadedRecipeNames.Remove(recipe.name))
			{
				LearnRecipe(recipe);
			}
		}
	}

	public void LearnRecipe(CraftingRecipe recipe)
	{
		if (!learnedRecipes.Contains(recipe))
		{
			learnedRecipes.Add(recipe);
		}
	}

	public MaterialDefinition GetMaterialDefinition(PhysicMaterial material)
	{
		if (material == null)
		{
			return null;
		}
		foreach (MaterialDefinition definition in materialDefinitions)
		{
			if (definition.material == material)
			{
				return definition;
			}
		}
		return null;
	}

	public List<AudioClip> GetFootstepSound(PhysicMaterial material)
	{
		if (material == null)
		{
			return null;
		}
		foreach (FootstepDefinition definition in footstepDefinitions)
		{
			if (definition.material == material)
			{
				return definition.sounds;
			}
		}
		return null;
	}

	#endregion

	#region Buffs and Attributes

	public List<BaseBuff> GetGlobalBuffs()
	{
		return _globalBuffs;
	}

	public void AddGlobalBuff(BaseBuff buff)
	{
		if (_globalBuffs.Contains(buff))
		{
			return;
		}
		_globalBuffs.Add(buff);
		if (onGlobalBuffsChanged != null)
		{
			onGlobalBuffsChanged();
		}
	}

	public void RemoveGlobalBuff(BaseBuff buff)
	{
		if (_globalBuffs.Remove(buff) && onGlobalBuffsChanged != null)
		{
			onGlobalBuffsChanged();
		}
	}

	public CharacterAttribute GetGlobalAttribute(int attribute_index)
	{
		foreach (CharacterAttribute attribute in globalAttributes)
		{
			if (attribute.GetAttributeIndex() == attribute_index)
			{
				return attribute;
			}
		}
		return null;
	}

	public AttributeCap GetAttributeCap(int attribute_index)
	{
		string attribute_name = CharacterAttributeManager.GetInstance().GetAttributeName(attribute_index);
		foreach (AttributeCap cap in attributeCaps)
		{
			if (cap.attributeName == attribute_name)
			{
				return cap;
			}
		}
		return null;
	}

	#endregion

	#region Factions

	protected static string _GetFactionKey(Faction faction, Faction target)
	{
		return faction.factionName + "\n" + target.factionName;
	}

	public float GetFactionAggro(Faction faction, Faction target)
	{
		float aggro;
		_factionAggro.TryGetValue(_GetFactionKey(faction, target), out aggro);
		return aggro;
	}

	/// <summary>
	/// With notify, a faction that turns hostile (aggro crossing above zero, not already an enemy)
	/// is announced on the HUD.
	/// </summary>
	public void ModifyFactionAggro(Faction faction, Faction target, float amount, bool notify = false)
	{
		float old_aggro = GetFactionAggro(faction, target);
		_factionAggro[_GetFactionKey(faction, target)] = old_aggro + amount;
		if (notify && old_aggro <= 0.0f && old_aggro + amount > 0.0f && !faction.IsEnemy(target) && GetDungeon() != null)
		{
			PlayGlobalSound(GetDungeon().hud.huntedSound, "important_notification");
			GetDungeon().hud.AddCombatMessage(faction.factionName + " consider you a threat!");
		}
	}

	public void ResetFactionAggro()
	{
		_factionAggro.Clear();
	}

	/// <summary>
	/// Picks a death message and fills in the victim and the killer.
	/// </summary>
	public string GetKillString(Player victim, IKillSource kill_source, WeaponClass weapon_class)
	{
		List<string> templates = killStrings;
		if (weapon_class != null && weapon_class.killStrings != null && weapon_class.killStrings.Count > 0)
		{
			templates = weapon_class.killStrings;
		}
		if (kill_source == null || templates.Count == 0)
		{
			return victim.characterName + " died.";
		}
		string text = templates[UnityEngine.Random.Range(0, templates.Count)];
		int victim_index = text.IndexOf("[VICTIM]");
		int killer_index = text.IndexOf("[KILLER");
		bool victim_first = victim_index >= 0 && (killer_index < 0 || victim_index < killer_index);
		text = text.Replace("[VICTIM]", victim.characterName);
		text = text.Replace("[KILLER'S]", kill_source.GetKillName(victim, true, victim_first));
		text = text.Replace("[KILLER]", kill_source.GetKillName(victim, false, victim_first));
		return text;
	}

	#endregion

	#region World Time and Weather

	public double GetWorldTime()
	{
		return worldTime;
	}

	/// <summary>
	/// Seconds since midnight, 0 to 86400.
	/// </summary>
	public double GetTimeOfDay()
	{
		return worldTime % 86400.0;
	}

	public void AdvanceTime(float seconds)
	{
		worldTime += seconds;
	}

	/// <summary>
	/// Seconds until the clock next reads time_of_day (seconds since midnight).
	/// </summary>
	public float GetTimeUntilTimeOfDay(double time_of_day)
	{
		double difference = (time_of_day - GetTimeOfDay()) % 86400.0;
		if (difference < 0.0)
		{
			difference += 86400.0;
		}
		return (float)difference;
	}

	/// <summary>
	/// "Day 3, 8:05 PM".
	/// </summary>
	public string GetWorldDateString()
	{
		int day = (int)Math.Floor(worldTime / 86400.0) + 1;
		int total_minutes = (int)(GetTimeOfDay() / 60.0);
		int hours = total_minutes / 60;
		int minutes = total_minutes % 60;
		int display_hours = hours % 12;
		if (display_hours == 0)
		{
			display_hours = 12;
		}
		return "Day " + day + ", " + display_hours + ":" + minutes.ToString("00") + (hours < 12 ? " AM" : " PM");
	}

	protected int _GetWeatherSpell()
	{
		return (int)Math.Floor(worldTime / weatherDuration);
	}

	/// <summary>
	/// The weather follows from the world time alone: each spell of weatherDuration seconds draws
	/// its type from a random sequence seeded by the spell's number.
	/// </summary>
	public WeatherType GetCurrentWeatherType()
	{
		SeededRandom random = new SeededRandom(_GetWeatherSpell());
		if (random.value < clearWeatherChance)
		{
			return WeatherType.WEATHER_CLEAR;
		}
		return (WeatherType)random.Range(1, Enum.GetValues(typeof(WeatherType)).Length);
	}

	public float GetWeatherTime()
	{
		return (float)(worldTime - _GetWeatherSpell() * (double)weatherDuration);
	}

	public float GetRemainingWeatherTime()
	{
		return weatherDuration - GetWeatherTime();
	}

	#endregion

	#region Time Scale, Pause and Cursor

	public void AddTimeScale(string key, float scale)
	{
		_timeScales[key] = scale;
	}

	public void RemoveTimeScale(string key)
	{
		_timeScales.Remove(key);
	}

	protected float _GetTimeScaleProduct()
	{
		float scale = 1.0f;
		foreach (float value in _timeScales.Values)
		{
			scale *= value;
		}
		return scale;
	}

	/// <summary>
	/// The product of the added time scales; zero while the world is paused or a frame is held.
	/// </summary>
	public float GetDesiredTimeScale()
	{
		if (_freezeFrameTime > 0.0f || GetWorldPaused())
		{
			return 0.0f;
		}
		return _GetTimeScaleProduct();
	}

	/// <summary>
	/// The world stops for the pause menu and for a time scale of zero (photo mode).
	/// </summary>
	public bool GetWorldPaused(bool ignore_pause_menu = false, bool ignore_menus = false)
	{
		if (!ignore_pause_menu && pauseMenu != null && pauseMenu.IsActive())
		{
			return true;
		}
		return _GetTimeScaleProduct() == 0.0f;
	}

	/// <summary>
	/// Game logic also stops for popups, the in-game menu and the character creator, and until the
	/// level has started.
	/// </summary>
	public bool GetLogicPaused(bool ignore_pause_menu = false, bool ignore_menus = false)
	{
		if (GetWorldPaused(ignore_pause_menu, ignore_menus))
		{
			return true;
		}
		Dungeon dungeon = GetDungeon();
		if (!ignore_menus)
		{
			if (popup != null && popup.IsActive())
			{
				return true;
			}
			if (dungeon != null && dungeon.ingameMenu != null && dungeon.ingameMenu.IsActive())
			{
				return true;
			}
		}
		if (dungeon != null)
		{
			if (!dungeon.IsLevelStarted())
			{
				return true;
			}
			if (dungeon.characterCreator != null && dungeon.characterCreator.IsActive())
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Holds the frame for a moment on a critical hit, unless the option turns it off.
	/// </summary>
	public void FreezeFrame()
	{
		if (critFrameHoldDisabled)
		{
			return;
		}
		_freezeFrameTime = 0.1f;
	}

	public void PushCursorUnlock()
	{
		cursorUnlocks++;
		UpdateCursorUnlock();
	}

	public void PopCursorUnlock()
	{
		cursorUnlocks = Mathf.Max(cursorUnlocks - 1, 0);
		UpdateCursorUnlock();
	}

	/// <summary>
	/// The cursor is free while a menu asks for it, a popup or the pause menu is up, or there is no
	/// player; otherwise it is locked for mouse look.
	/// </summary>
	public void UpdateCursorUnlock()
	{
		bool unlocked = cursorUnlocks > 0 || _player == null
			|| (pauseMenu != null && pauseMenu.IsActive())
			|| (popup != null && popup.IsActive());
		Cursor.lockState = unlocked ? CursorLockMode.None : CursorLockMode.Locked;
	}

	/// <summary>
	/// Spreads enemy sight checks over frames: a few each frame, the rest wait.
	/// </summary>
	public bool ShouldCheckSight()
	{
		if (_sightCheckFrame != Time.frameCount)
		{
			_sightCheckFrame = Time.frameCount;
			_sightChecks = 0;
		}
		if (_sightChecks >= maxSightChecksPerFrame)
		{
			return false;
		}
		_sightChecks++;
		return true;
	}

	#endregion

	#region Sound and Screen

	/// <summary>
	/// Plays a sound that is not placed in the world. Each channel has one source, so a new sound
	/// cuts off the last one on the same channel. Channel sounds play through a pause.
	/// </summary>
	public AudioSource PlayGlobalSound(AudioClip clip, string channel)
	{
		if (clip == null)
		{
			return null;
		}
		AudioSource source;
		if (!_soundChannels.TryGetValue(channel, out source) || source == null)
		{
			GameObject channel_object = new GameObject("Sound Channel " + channel);
			channel_object.transform.parent = transform;
			source = channel_object.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.ignoreListenerPause = true;
			_soundChannels[channel] = source;
		}
		source.Stop();
		source.clip = clip;
		source.Play();
		return source;
	}

	/// <summary>
	/// Shows the text in a popup with an Okay button; on_close runs when it is closed.
	/// </summary>
	public void ShowPopup(TextAsset text, Callback on_close)
	{
		PlayGlobalSound(noticeSound, "notification");
		popup.BeginPopup(string.Empty);
		popup.AddWidget<PopupLabel>(string.Empty).SetAlignment(TextAnchor.UpperLeft).SetLabel(GameInput.GetInstance().GetControlText(text.text));
		popup.AddWidget<PopupSpacer>(string.Empty);
		popup.AddWidget<PopupButton>(string.Empty).SetAlignment(TextAnchor.UpperRight).SetHotkey("Accept").SetLabel("Okay").AddCallback(delegate(PopupButton button)
		{
			popup.ClosePopup();
			if (on_close != null)
			{
				on_close();
			}
		});
		popup.EndPopup();
	}

	/// <summary>
	/// Shows the tutorial text Resources/Tutorials/&lt;key&gt; once; the key records that it was seen.
	/// </summary>
	public void ShowTutorial(string key)
	{
		if (HasKey(key))
		{
			return;
		}
		AddKey(key);
		TextAsset text = Resources.Load("Tutorials/" + key) as TextAsset;
		if (text != null)
		{
			ShowPopup(text, null);
		}
	}

	public string GetLoadScreenHint()
	{
		if (loadScreenHints.Count == 0)
		{
			return string.Empty;
		}
		return loadScreenHints[UnityEngine.Random.Range(0, loadScreenHints.Count)];
	}

	public float GetFOV()
	{
		return _fieldOfView;
	}

	/// <summary>
	/// Reads the player's options whenever the configuration is loaded or applied.
	/// </summary>
	protected void _OnConfigUpdated()
	{
		ConfigManager config = ConfigManager.GetInstance();
		int int_value = 0;
		float float_value = 0.0f;

		if (config.GetFloat("sensitivity", "input", ref float_value))
		{
			sensitivity = float_value;
		}
		if (config.GetInt("invert_y", "input", ref int_value))
		{
			invertY = int_value != 0;
		}
		if (config.GetInt("disable_gamepad", "input", ref int_value))
		{
			disableGamepad = int_value != 0;
		}
		if (config.GetInt("gamepad_camera_toggle_disabled", "input", ref int_value))
		{
			gamepadCameraToggleDisabled = int_value != 0;
		}
		if (config.GetInt("captions", "gameplay", ref int_value) && captions != null)
		{
			captions.gameObject.SetActive(int_value != 0);
		}
		if (config.GetInt("crit_frame_hold_disabled", "gameplay", ref int_value))
		{
			critFrameHoldDisabled = int_value != 0;
		}
		if (config.GetInt("view_bob", "gameplay", ref int_value))
		{
			viewBob = int_value != 0;
		}
		if (config.GetInt("iron_sights", "gameplay", ref int_value))
		{
			ironSights = int_value != 0;
		}
		if (config.GetInt("hide_crosshair_mode", "gameplay", ref int_value))
		{
			hideCrosshairMode = int_value;
		}
		if (config.GetInt("aim_assist", "gameplay", ref int_value))
		{
			aimAssist = int_value != 0;
		}
		if (config.GetFloat("sound_volume", "audio", ref float_value))
		{
			soundVolume = float_value;
		}
		if (config.GetFloat("music_volume", "audio", ref float_value))
		{
			musicVolume = float_value;
		}
		if (config.GetInt("fullscreen", "display", ref int_value))
		{
			fullscreenMode = int_value;
		}
		if (config.GetInt("vsync", "display", ref int_value))
		{
			QualitySettings.vSyncCount = int_value;
		}
		if (config.GetInt("antialiasing", "display", ref int_value))
		{
			QualitySettings.antiAliasing = int_value;
		}
		if (config.GetInt("anisotropic_filtering", "display", ref int_value))
		{
			QualitySettings.anisotropicFiltering = (AnisotropicFiltering)int_value;
		}
		if (config.GetInt("pixel_light_count", "display", ref int_value))
		{
			QualitySettings.pixelLightCount = int_value;
		}
		// A missing or zero FOV means the default of 50, as the display options show it.
		_fieldOfView = 50.0f;
		if (config.GetFloat("fov", "display", ref float_value) && float_value != 0.0f)
		{
			_fieldOfView = float_value;
		}
	}

	public void SetAchievement(string achievement_name)
	{
		SteamUserStats.SetAchievement(achievement_name);
		SteamUserStats.StoreStats();
	}

	#endregion

	#region Saving

	protected static JsonSerializerSettings _GetJsonSettings()
	{
		JsonSerializerSettings settings = new JsonSerializerSettings();
		settings.TypeNameHandling = TypeNameHandling.Auto;
		settings.PreserveReferencesHandling = PreserveReferencesHandling.Objects;
		settings.Formatting = Formatting.Indented;
		settings.Converters.Add(new BaseItemJsonConverter());
		return settings;
	}

	/// <summary>
	/// The level's saveables write their current state into their save data.
	/// </summary>
	protected void _SerializeArea()
	{
		Dungeon dungeon = GetDungeon();
		if (dungeon == null)
		{
			return;
		}
		foreach (Saveable saveable in new List<Saveable>(dungeon.GetSaveables()))
		{
			if (saveable != null && saveable.data != null)
			{
				saveable.SerializeData();
			}
		}
	}

	/// <summary>
	/// The game can be saved while a started level is played normally: not during a run, a
	/// cutscene, a load or with the player down.
	/// </summary>
	public bool CanSave()
	{
		if (_infiniteCooler || isDeserializing)
		{
			return false;
		}
		if (GetPlayer() == null || !GetPlayer().IsAlive())
		{
			return false;
		}
		if (GetDungeon() == null || !GetDungeon().IsLevelStarted())
		{
			return false;
		}
		if (cutscene != null && cutscene.IsActive())
		{
			return false;
		}
		if (loadingScreen != null && loadingScreen.IsActive())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Writes the whole game to the save file. Infinite Cooler runs are not saved; the game was
	/// saved when the run began.
	/// </summary>
	public void SaveGame()
	{
		if (_infiniteCooler)
		{
			return;
		}
		_SerializeArea();

		GameSaveData data = new GameSaveData();
		data.worldTime = worldTime;
		data.playTime = playTime;
		data.level = level;
		data.gameKeys = new List<string>(gameKeys.Keys);
		data.globalBuffs = new List<string>();
		foreach (BaseBuff buff in _globalBuffs)
		{
			data.globalBuffs.Add(buff.name);
		}
		data.learnedRecipes = new List<string>(_loadedRecipeNames);
		foreach (CraftingRecipe recipe in learnedRecipes)
		{
			data.learnedRecipes.Add(recipe.name);
		}
		data.saveData = saveData;
		data.areaSaveData = areaSaveData;
		data.player = _player != null ? _player.SerializeData() : _loadedPlayerData;
		data.quests = QuestManager.GetInstance().SerializeData();
		data.globalContainer = globalContainer.SerializeData();
		data.courierBox = courierBox.SerializeData();
		data.courierRunBox = courierRunBox.SerializeData();
		data.lostItems = lostItems.SerializeData();
		// Serializing stamped the current loss identifier on every saved item; the next save gets a
		// new one.
		itemLossIdentifier++;
		data.itemLossIdentifier = itemLossIdentifier;

		SaveData(SaveFileName, JsonConvert.SerializeObject(data, _GetJsonSettings()), SaveFileExtension);
	}

	/// <summary>
	/// Reads the save file back, if there is one. The player's part waits until a level makes the
	/// player.
	/// </summary>
	protected void _LoadGame()
	{
		if (!DataExists(SaveFileName, SaveFileExtension))
		{
			return;
		}
		GameSaveData data = JsonConvert.DeserializeObject<GameSaveData>(LoadData(SaveFileName, SaveFileExtension), _GetJsonSettings());

		isDeserializing = true;
		worldTime = data.worldTime;
		playTime = data.playTime;
		level = data.level;
		itemLossIdentifier = data.itemLossIdentifier;
		gameKeys.Clear();
		foreach (string key in data.gameKeys)
		{
			gameKeys[key] = true;
		}
		_globalBuffs.Clear();
		foreach (string buff_name in data.globalBuffs)
		{
			BaseBuff buff = BaseBuff.GetBuff(buff_name);
			if (buff != null)
			{
				_globalBuffs.Add(buff);
			}
		}
		learnedRecipes.Clear();
		_loadedRecipeNames = new List<string>(data.learnedRecipes);
		_ResolveLearnedRecipes();
		saveData = data.saveData;
		areaSaveData = data.areaSaveData;
		data.globalContainer.DeserializeData(globalContainer);
		data.courierBox.DeserializeData(courierBox);
		data.courierRunBox.DeserializeData(courierRunBox);
		data.lostItems.DeserializeData(lostItems);
		QuestManager.GetInstance().DeserializeData(data.quests);
		isDeserializing = false;

		_loadedPlayerData = data.player;
		_ApplyLoadedPlayerData();

		if (onKeysChanged != null)
		{
			onKeysChanged();
		}
		if (onGlobalBuffsChanged != null)
		{
			onGlobalBuffsChanged();
		}
	}

	/// <summary>
	/// Data files sit in the game's working folder, where ModManager reads disabled_mods.cfg and
	/// load_order.cfg back.
	/// </summary>
	protected static string _GetDataPath(string file_name, string extension)
	{
		return file_name + "." + extension;
	}

	/// <summary>
	/// Writes a text file in the working folder.
	/// </summary>
	public void SaveData(string file_name, string data, string extension)
	{
		File.WriteAllText(_GetDataPath(file_name, extension), data);
	}

	/// <summary>
	/// Reads a text file from the working folder; a missing file reads as empty.
	/// </summary>
	public string LoadData(string file_name, string extension)
	{
		string path = _GetDataPath(file_name, extension);
		if (!File.Exists(path))
		{
			return string.Empty;
		}
		return File.ReadAllText(path);
	}

	public bool DataExists(string file_name, string extension)
	{
		return File.Exists(_GetDataPath(file_name, extension));
	}

	#endregion

	#region Infinite Cooler and Courier Runs

	public bool IsInfiniteCooler()
	{
		return _infiniteCooler;
	}

	/// <summary>
	/// True once the time server has answered (and for a run started online); offline runs are
	/// not online.
	/// </summary>
	public bool IsOnlineMode()
	{
		return _onlineMode;
	}

	public int GetInfiniteSeed()
	{
		return _infiniteSeed;
	}

	/// <summary>
	/// Saves the game and starts a run of endless seeded floors. An online run uses the day's seed
	/// from the server date; otherwise the console's seed override, or a random one.
	/// </summary>
	public void StartInfiniteCooler(bool online)
	{
		SaveGame();
		_infiniteCooler = true;
		_courierRun = false;
		_onlineMode = online;
		if (online)
		{
			DateTime today = GetServerToday();
			_infiniteSeed = today.Year * 10000 + today.Month * 100 + today.Day;
		}
		else if (infiniteCoolerSeedOverride >= 0)
		{
			_infiniteSeed = infiniteCoolerSeedOverride;
		}
		else
		{
			_infiniteSeed = UnityEngine.Random.Range(0, 100000);
		}
		level = 1;
		score = 0;
		kills = 0;
		LoadLevel(infiniteCoolerLevel, null, true);
	}

	/// <summary>
	/// A run ends when the player goes home. What the courier shipped in the courier box during a
	/// courier run becomes the delivery waiting to be redeemed.
	/// </summary>
	protected void _EndInfiniteCooler()
	{
		if (_courierRun)
		{
			foreach (BaseItem item in courierBox.GetItems(true))
			{
				// AddItem moves one unit of a stack at a time.
				for (int count = item.GetCount(); count > 0; count--)
				{
					courierRunBox.AddItem(item, false);
				}
			}
		}
		_infiniteCooler = false;
		_courierRun = false;
	}

	/// <summary>
	/// Starts the day's courier run. An online run needs the server and may be tried once a day;
	/// on_fail runs when it can't start, on_success just before the run loads.
	/// </summary>
	public void StartCourierRun(Callback on_fail, Callback on_success, bool online)
	{
		if (online && (!IsOnlineMode() || !CanAttemptCourierRun()))
		{
			if (on_fail != null)
			{
				on_fail();
			}
			return;
		}
		if (online)
		{
			PlayerPrefs.SetString(CourierRunPrefsKey, GetServerToday().ToString("yyyy-MM-dd"));
			PlayerPrefs.Save();
			_courierRunAttempted = true;
		}
		if (on_success != null)
		{
			on_success();
		}
		StartInfiniteCooler(online);
		_courierRun = true;
	}

	/// <summary>
	/// Checks whether today's courier run was already tried on this machine.
	/// </summary>
	public IEnumerator CheckCourierRunValidity()
	{
		_courierRunAttempted = PlayerPrefs.GetString(CourierRunPrefsKey, string.Empty) == GetServerToday().ToString("yyyy-MM-dd");
		yield break;
	}

	public bool CanAttemptCourierRun()
	{
		return !_courierRunAttempted;
	}

	public string GetLeaderboardName(DateTime date)
	{
		return "courier_run_" + date.ToString("yyyy_MM_dd");
	}

	/// <summary>
	/// Asks the time server for the time; online mode follows whether it answered. on_complete
	/// runs once the answer is in.
	/// </summary>
	public IEnumerator GetTimeFromServer(Callback on_complete)
	{
		TimeServer.TimeRequest request = TimeServer.TimeServerClient.RequestTime();
		while (!request.isDone)
		{
			yield return null;
		}
		_onlineMode = request.succeeded;
		if (request.succeeded)
		{
			_hasServerTime = true;
			_serverTime = request.serverTime;
			_serverTimeReceivedAt = Time.realtimeSinceStartup;
		}
		if (on_complete != null)
		{
			on_complete();
		}
	}

	/// <summary>
	/// The server's time is asked for again after an hour.
	/// </summary>
	public bool NeedServerTimeUpdate()
	{
		return !_hasServerTime || Time.realtimeSinceStartup - _serverTimeReceivedAt > 3600.0f;
	}

	/// <summary>
	/// Today's date on the server (UTC), counting the time since it last answered.
	/// </summary>
	public DateTime GetServerToday()
	{
		if (!_hasServerTime)
		{
			return TimeServer.TimeServerClient.RequestTime().serverTime.Date;
		}
		return _serverTime.AddSeconds(Time.realtimeSinceStartup - _serverTimeReceivedAt).Date;
	}

	#endregion

	#region Console

	/// <summary>
	/// The developer console's commands: the method of the console commands class, its
	/// description, and its usage line. Each is registered under its name in capitals.
	/// </summary>
	protected static readonly string[,] _consoleCommands = new string[,]
	{
		{ "UnlockAllCustomizations", "Unlocks every character customization.", "UnlockAllCustomizations" },
		{ "SpawnItem", "Drops an item at the player's feet.", "SpawnItem <item name>" },
		{ "Equip", "Equips an item from the player's inventory.", "Equip <item name>" },
		{ "GiveItem", "Puts items in the player's inventory.", "GiveItem [count] <item name>" },
		{ "GiveAllItems", "Places one of every item in the Stash.", "GiveAllItems" },
		{ "ToggleHUD", "Shows or hides the HUD.", "ToggleHUD" },
		{ "GiveBuff", "Gives the player a buff.", "GiveBuff <buff name>" },
		{ "Heal", "Heals the player fully.", "Heal" },
		{ "Kill", "Kills the player.", "Kill" },
		{ "KillTarget", "Kills the character the player looks at.", "KillTarget" },
		{ "StartInfiniteCooler", "Starts an infinite Cooler run.", "StartInfiniteCooler [seed]" },
		{ "StartHunt", "Starts the hunt on this floor now.", "StartHunt" },
		{ "FillAmmo", "Refills the equipped weapon's magazine.", "FillAmmo" },
		{ "ListItems", "Lists the items whose names contain the text.", "ListItems [text]" },
		{ "StartQuest", "Starts the first quest whose name contains the text.", "StartQuest <quest name>" },
		{ "ListQuests", "Lists the quests whose names contain the text.", "ListQuests [text]" },
		{ "ListBuffs", "Lists the buffs whose names contain the text.", "ListBuffs [text]" },
		{ "ListFlags", "Lists the global flags that contain the text.", "ListFlags [text]" },
		{ "HasFlag", "Tells whether a global flag is set.", "HasFlag <flag>" },
		{ "AddFlag", "Sets a global flag.", "AddFlag <flag>" },
		{ "RemoveFlag", "Clears a global flag.", "RemoveFlag <flag>" },
		{ "Clear", "Clears the console.", "Clear" },
		{ "SetTime", "Advances the clock to a time of day.", "SetTime <hours> <minutes> <am|pm>" },
		{ "EnterCooler", "Enters a Cooler at a stage (0 for its exterior).", "EnterCooler <cooler> <stage> [seed]" },
		{ "LoadLevel", "Saves and loads a level by name.", "LoadLevel <level name>" },
		{ "Go", "Saves and travels to a place.", "Go <home|home_interior|ony|ony_interior|road>" },
		{ "SetInfiniteAmmo", "Shows or sets infinite ammo.", "SetInfiniteAmmo [true|false]" },
		{ "SetHideDialogue", "Shows or sets whether dialogue captions are hidden.", "SetHideDialogue [true|false]" },
		{ "EnterCharacterCreator", "Opens the character creator.", "EnterCharacterCreator" },
		{ "AdvanceRadio", "Plays the next track on the radio.", "AdvanceRadio" },
		{ "Macro", "Runs each line of <file>.txt in the save folder as a command.", "Macro [file]" },
		{ "EnterPhotoMode", "Enters photo mode.", "EnterPhotoMode" }
	};

	/// <summary>
	/// Adds the developer console with its HELP command and registers every public static command
	/// method (string Command(params string[])) of the console commands class in
	/// Wenzil.Console.Commands.
	/// </summary>
	protected void _StartConsole()
	{
		_console = gameObject.AddComponent<Wenzil.Console.Console>();
		Wenzil.Console.ConsoleCommandsDatabase.RegisterCommand("HELP", "Lists the commands, or shows how to use one.", "Help [command]", Wenzil.Console.Commands.HelpCommand.Execute);

		Type commands_class = null;
		foreach (Type type in typeof(Globals).Assembly.GetTypes())
		{
			if (type.Namespace == "Wenzil.Console.Commands" && !type.IsNested && type.IsAbstract && type.IsSealed)
			{
				commands_class = type;
			}
		}
		if (commands_class == null)
		{
			return;
		}
		foreach (MethodInfo method in commands_class.GetMethods(BindingFlags.Public | BindingFlags.Static))
		{
			ParameterInfo[] parameters = method.GetParameters();
			if (method.ReturnType != typeof(string) || parameters.Length != 1 || parameters[0].ParameterType != typeof(string[]))
			{
				continue;
			}
			string description = string.Empty;
			string usage = method.Name;
			for (int i = 0; i < _consoleCommands.GetLength(0); i++)
			{
				if (_consoleCommands[i, 0] == method.Name)
				{
					description = _consoleCommands[i, 1];
					usage = _consoleCommands[i, 2];
				}
			}
			Func<string[], string> callback = (Func<string[], string>)Delegate.CreateDelegate(typeof(Func<string[], string>), method);
			Wenzil.Console.ConsoleCommandsDatabase.RegisterCommand(method.Name.ToUpperInvariant(), description, usage, callback);
		}
	}

	#endregion
}

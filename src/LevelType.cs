/*
 * Describes a dungeon level type, built up in three layers: its own fields, an optional
 * baseLevelType whose getters are called recursively, and a FloorType picked from floorTypes by
 * the current dungeon level. Most getters look that floor up through the Globals dungeon, let it
 * override or extend the level's values, and merge pools without adding duplicates. Initialize may
 * roll a LevelVariant that adds dungeon tags. ProcessEnemy spends random difficulty points to
 * upgrade a spawned enemy and renames it after the upgrade it received most. The class runs in
 * edit mode, so the resort flag and the bounds gizmo work in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LevelType : MonoBehaviour
{
	/// <summary>
	/// Orders monsters by GameObject name, whatever the method's name says; used by the edit-mode
	/// resort in Update.
	/// </summary>
	public static int SortMonstersByLevel(Enemy a, Enemy b)
	{
		return a.gameObject.name.CompareTo(b.gameObject.name);
	}

	[SerializeField] public string visitedFlag = string.Empty;
	[SerializeField] public string completedFlag = string.Empty;

	[SerializeField] public LevelType baseLevelType = null;

	[SerializeField] public List<Room> rooms;
	[SerializeField] public GameObject roomParticlePrefab;
	protected RoomExit _openExits; // runtime only

	[SerializeField] public GameObject doorPrefab;
	[SerializeField] public List<Enemy> monsters;
	[SerializeField] public List<SpawnableItem> randomObjectPool;
	[SerializeField] public AudioClip music;
	[SerializeField] public Cutscene startCutscene;
	[SerializeField] public Color blackColor = Color.black;
	[SerializeField] public Color lightColor;
	[SerializeField] public Color coolerTint = new Color(0.0f, 234 / 255.0f, 1.0f, 1.0f);
	[SerializeField] public string levelSubname;
	[SerializeField] public string levelName;
	[SerializeField] public bool usePVS = true;
	[SerializeField] public bool maskMinimapWithNavmesh = true;
	[SerializeField] public bool dynamicLevelBounds = false;
	[SerializeField] public int decalsPerRoom = 2;
	[SerializeField] public List<GameObject> clutterPrefabs;
	[SerializeField] public List<SpawnableItem> ceilingClutterPrefabs;
	[SerializeField] public List<GameObject> wallDecalPrefabs;
	[SerializeField] public float hunterMusicMaxDistance = 20.0f;
	[SerializeField] public List<Topic> computerTopics;
	[SerializeField] public List<TextLog> textLogs;
	[SerializeField] public List<FloorType> floorTypes;
	[SerializeField] public Texture2D minimapOverride;
	[SerializeField] public string dungeonTags = string.Empty;
	[SerializeField] public string saveableAreaName = string.Empty;

	[SerializeField] public bool prebakedNavmesh = false;
	[SerializeField] public bool resort = false;
	/// <summary>
	/// Cached ENEMY_UPGRADE_BONUS value. A value of -1 means it has not been read yet, and
	/// ProcessEnemy fills it on first use.
	/// </summary>
	protected int _bonusDifficulty = -1;

	[SerializeField] public float buffLevelMultiplier = 1.0f;

	[SerializeField] public List<WallTextureDefinition> wallTextureDefinitions;

	[SerializeField] public Enemy hunter;
	[SerializeField] public Bounds levelBounds;

	[SerializeField] public bool useSceneEnvironmentalLighting = true;

	[SerializeField] public Color skyColor;
	[SerializeField] public Color equatorColor;
	[SerializeField] public Color groundColor;
	[SerializeField] public float ambientIntensity;
	[SerializeField] public Color fogColor;
	[SerializeField] public float fogDensity = 0.025f;

	/// <summary>
	/// Chance from 0 to 1 that Initialize picks a random child LevelVariant.
	/// </summary>
	[SerializeField] public float variantChance = 0.0f;
	[SerializeField] public LevelVariant variant;

	public virtual void Initialize()
	{
		// The null check runs first, so a variant already assigned in the inspector uses up no
		// dungeon random draw.
		if (variant == null && Globals.GetInstance().GetDungeonRandom().Range(0.0f, 1.0f) < variantChance)
		{
			variant = Util.GetRandom<LevelVariant>(new List<LevelVariant>(GetComponentsInChildren<LevelVariant>()), Globals.GetInstance().GetDungeonRandom());
		}
	}

	/// <summary>
	/// Fog color and density both come from the floor only when the floor sets overrideFog.
	/// </summary>
	public virtual Color GetFogColor()
	{
		FloorType floorType = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floorType != null && floorType.overrideFog)
		{
			return floorType.fogColor;
		}

		return fogColor;
	}

	public virtual float GetFogDensity()
	{
		FloorType floorType = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floorType != null && floorType.overrideFog)
		{
			return floorType.fogDensity;
		}

		return fogDensity;
	}

	public virtual Enemy GetRandomEnemy()
	{
		WeightedTable<Enemy> table = new WeightedTable<Enemy>();
		// Unless infinite cooler mode is on, monsters whose difficultyRank is above the current
		// difficulty level are left out of the table.
		foreach (Enemy monster in GetMonsterPool())
		{
			if (Globals.GetInstance().IsInfiniteCooler() ||
				monster.difficultyRank <= Globals.GetInstance().GetDungeon().GetCurrentDifficultyLevel())
			{
				table.AddItem(monster);
			}
		}
		return table.GetRandom(Globals.GetInstance().GetDungeonRandom());
	}

	public virtual Cutscene GetStartCutscene()
	{
		return startCutscene;
	}

	public virtual Color GetCoolerTint()
	{
		return coolerTint;
	}

	public void OnDrawGizmos()
	{
		if (!dynamicLevelBounds)
		{
			Gizmos.DrawWireCube(levelBounds.center, levelBounds.size);
		}
	}

	/// <summary>
	/// A level counts as procedural only when a floor type exists, that floor is not
	/// entrance-room-only, the level bounds are dynamic, and the room pool has at least two rooms.
	/// </summary>
	public bool IsProcedurallyGenerated()
	{
		if (GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel()) == null)
		{
			return false;
		}

		if (GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel()).GetEntranceRoomOnly())
		{
			return false;
		}

		if (!dynamicLevelBounds)
		{
			return false;
		}

		if (GetRoomPool().Count <= 1)
		{
			return false;
		}

		return true;
	}

	public virtual float GetEnemySpawnWeightModifier(Enemy enemy)
	{
		// Multiplication binds first, so delta = rank - level * enemyDifficultyBonus. An enemy
		// above that line gets weight 0. Otherwise the weight halves for each point below it: rank
		// 3 at level 3 with a bonus of 1 gives a factor of 1, and rank 2 gives 0.5.
		float delta = enemy.GetDifficultyRank() - Globals.GetInstance().GetDungeon().GetCurrentDifficultyLevel() * Globals.GetInstance().enemyDifficultyBonus;
		if (delta > 0)
		{
			delta = 0.0f;
		}
		else
		{
			delta = Mathf.Pow(0.5f, Mathf.Abs(delta));
		}

		// modify spawn weight by dungeon progress, bias heavily towards stuff that was
		// introduced recently, so there aren't many of the basic enemies in the beginning
		return delta * (enemy.spawnWeight + enemy.difficultyWeightBonus * Globals.GetInstance().GetDungeon().GetCurrentRoomDifficulty());
	}

	public virtual Color GetBlackColor()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			return floor.GetBlackColor(blackColor);
		}

		return blackColor;
	}

	public Enemy GetHunter()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			return floor.GetHunter(hunter);
		}

		return hunter;
	}

	/// <summary>
	/// The floor's monsters are appended without a duplicate check, so an enemy listed in both
	/// places is counted twice.
	/// </summary>
	public virtual List<Enemy> GetMonsterPool()
	{
		List<Enemy> pool = new List<Enemy>();
		pool.AddRange(monsters);
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			pool.AddRange(floor.GetMonsterPool());
		}
		return pool;
	}

	public bool GetEntranceRoomOnly()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			return floor.GetEntranceRoomOnly();
		}

		return false;
	}

	/// <summary>
	/// The order is own rooms, then base-type rooms, then floor rooms. Rooms from the base type and
	/// the floor are skipped when already present, but duplicates inside rooms itself are kept.
	/// </summary>
	public virtual List<Room> GetRoomPool()
	{
		List<Room> pool = new List<Room>();
		pool.AddRange(rooms);
		if (baseLevelType != null)
		{
			foreach (Room room in baseLevelType.GetRoomPool())
			{
				if (!pool.Contains(room))
				{
					pool.Add(room);
				}
			}
		}
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			foreach (Room room in floor.GetRoomPool())
			{
				if (!pool.Contains(room))
				{
					pool.Add(room);
				}
			}
		}
		return pool;
	}

	/// <summary>
	/// A non-empty floor name wins; otherwise the level's saveableAreaName is used.
	/// </summary>
	public string GetSaveableAreaName(int level)
	{
		FloorType floor = GetFloorType(level);
		string output = string.Empty;
		if (floor != null)
		{
			output = floor.GetSaveableAreaName();
		}
		if (output == string.Empty)
		{
			output = saveableAreaName;
		}
		return output;
	}

	/// <summary>
	/// This method and GetLevelName both fall back to levelName and replace [LEVEL] with the level
	/// number, so "Depth [LEVEL]" at level 3 becomes "Depth 3".
	/// </summary>
	public string GetAreaName(int level)
	{
		FloorType floor = GetFloorType(level);
		string output = string.Empty;
		if (floor != null)
		{
			output = floor.GetAreaName();
		}
		if (output == string.Empty)
		{
			output = levelName;
		}
		return output.Replace("[LEVEL]", level + string.Empty);
	}

	public string GetLevelName(int level)
	{
		FloorType floor = GetFloorType(level);
		string output = string.Empty;
		if (floor != null)
		{
			output = floor.GetLevelName();
		}
		if (output == string.Empty)
		{
			output = levelName;
		}
		return output.Replace("[LEVEL]", level + string.Empty);
	}

	/// <summary>
	/// Ticking resort in the inspector sorts monsters once, and the flag clears itself.
	/// </summary>
	public void Update()
	{
		if (resort)
		{
			resort = false;
			monsters.Sort(SortMonstersByLevel);
		}
	}

	/// <summary>
	/// Levels are 1-based and clamp to the last entry. With three floor types, level 1 maps to
	/// index 0 and level 5 maps to index 2.
	/// </summary>
	public FloorType GetFloorType(int level)
	{
		if (floorTypes.Count == 0)
		{
			return null;
		}

		int index = level - 1;
		if (index >= floorTypes.Count)
		{
			index = floorTypes.Count - 1;
		}

		return floorTypes[index];
	}

	public virtual Room GetEntranceRoom()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			return floor.GetEntranceRoom();
		}

		return null;
	}

	public virtual Room GetExitRoom()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			return floor.GetExitRoom();
		}

		return null;
	}

	public virtual int GetFloorComplexity()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		return floor.GetFloorComplexity();
	}

	public virtual AudioClip GetMusic()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			AudioClip clip = floor.GetMusic();
			if (clip != null)
			{
				return clip;
			}
		}

		return music;
	}

	public List<Topic> GetComputerTopics()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		List<Topic> output = new List<Topic>(computerTopics);
		if (floor != null)
		{
			List<Topic> floorTopics = floor.GetComputerTopics();
			output.AddRange(floorTopics);
		}
		return output;
	}

	/// <summary>
	/// Uses the same layering as GetRoomPool: own items first, then base-type and floor items that
	/// are not already in the pool.
	/// </summary>
	public virtual List<SpawnableItem> GetRandomObjectPool()
	{
		List<SpawnableItem> pool = new List<SpawnableItem>(randomObjectPool);

		if (baseLevelType != null)
		{
			List<SpawnableItem> basePool = baseLevelType.GetRandomObjectPool();
			foreach (SpawnableItem item in basePool)
			{
				if (!pool.Contains(item))
				{
					pool.Add(item);
				}
			}
		}
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			List<SpawnableItem> floorPool = floor.GetRandomObjectPool();
			foreach (SpawnableItem item in floorPool)
			{
				if (!pool.Contains(item))
				{
					pool.Add(item);
				}
			}
		}

		return pool;
	}

	/// <summary>
	/// A leading '!' inverts the test, so "!dark" passes only when "dark" is absent, and a blank
	/// tag always passes. The tags are read from the dungeon's current level type, not from this
	/// instance.
	/// </summary>
	public bool HasDungeonTag(string required_tag)
	{
		required_tag = required_tag.Trim();
		if (required_tag.Length > 0)
		{
			bool find = true;
			if (required_tag[0] == '!')
			{
				required_tag = required_tag.Substring(1);
				find = false;
			}
			if (Globals.GetInstance().GetDungeon().GetLevelType().GetDungeonTags().Contains(required_tag.ToLower()) != find)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Gathers own, variant and floor tags, then appends "level_N", for example "level_4" on level
	/// 4. Every entry is lowercased and trimmed so that HasDungeonTag can match its lowercased
	/// input.
	/// </summary>
	public virtual List<string> GetDungeonTags()
	{
		List<string> output = new List<string>();
		output.AddRange(dungeonTags.Split(','));
		if (variant != null)
		{
			output.AddRange(variant.GetDungeonTags());
		}
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		if (floor != null)
		{
			output.AddRange(floor.GetDungeonTags());
		}
		output.Add("level_" + Globals.GetInstance().GetDungeon().GetDungeonLevel());
		for (int i = 0; i < output.Count; ++i)
		{
			output[i] = output[i].ToLower().Trim();
		}
		return output;
	}

	/// <summary>
	/// Priority goes to the floor's sets, then this level's, then the base type's; each one is used
	/// only when the one before it is null or empty.
	/// </summary>
	public virtual List<WallTextureDefinition> GetWallTextureSets()
	{
		FloorType floor = GetFloorType(Globals.GetInstance().GetDungeon().GetDungeonLevel());
		List<WallTextureDefinition> output = null;
		if (floor != null)
		{
			output = floor.GetWallTextureSets();
		}
		if (output == null || output.Count == 0)
		{
			output = wallTextureDefinitions;
		}
		if (output.Count == 0 && baseLevelType != null)
		{
			output = baseLevelType.GetWallTextureSets();
		}

		return output;
	}

	/// <summary>
	/// Upgrades a non-unique enemy that stands inside a room. The points to spend are the floor of
	/// a random value between 0 and the room's difficulty bonus, plus the player bonus; a roll of
	/// 3.7 with a bonus of 2 gives 5 points. Each pass of the loop picks one of four upgrades at
	/// random until the points are used up.
	/// </summary>
	public virtual void ProcessEnemy(Enemy enemy)
	{
		Room enemyRoom = Globals.GetInstance().GetDungeon().GetRoomAtPosition(enemy.transform.position);
		if (enemyRoom == null)
		{
			return;
		}

		if (enemy.isUnique)
		{
			return;
		}

		float difficultyBonus = Globals.GetInstance().GetDungeonRandom().Range(0.0f, enemyRoom.GetDifficultyBonus());

		// Read once for each LevelType instance, so later changes to the player's value are not
		// seen here.
		if (_bonusDifficulty == -1)
		{
			_bonusDifficulty = (int)Globals.GetInstance().GetPlayer().GetSymbolValue(CharacterAttributeManager.GetInstance().GetAttributeIndex("ENEMY_UPGRADE_BONUS"), Globals.GetInstance().GetPlayer().GetContextTagQuery());
		}

		if ((difficultyBonus <= 0.0f) && (_bonusDifficulty == 0))
		{
			return;
		}

		int pointsLeft = Mathf.FloorToInt(difficultyBonus);
		pointsLeft += _bonusDifficulty;

		// kind of tracking which one is used the most to present this in the name, is dumb probably
		int modded = 0, buffed = 0, healthful = 0, kitted = 0;

		while (pointsLeft > 0)
		{
			switch (Globals.GetInstance().GetDungeonRandom().Range(0, 4))
			{
			// Costs 10 points, which are spent even when no mod gets added. With fewer than 10
			// points nothing is spent and the loop rolls again.
			case 0:
				// mod an item or two

				if (pointsLeft >= 10)
				{
					BaseEquipment equip = Util.GetRandom<BaseEquipment>(enemy.GetEquippedItems(), Globals.GetInstance().GetDungeonRandom());
					if (equip != null && equip.GetMods().Count == 0)
					{
						if (equip != null)
						{
							List<ModItem> candidates = new List<ModItem>();
							foreach (BaseItem item in Globals.GetInstance().GetItems())
							{
								if ((item is ModItem) && item.GetWeight(false) > 0)
								{
									ModItem modItem = item as ModItem;
									if (modItem.mod.CanModEquipment(equip))
									{
										candidates.Add(modItem);
									}
								}
							}
							ModItem chosenMod = Util.GetRandom<ModItem>(candidates, Globals.GetInstance().GetDungeonRandom());
							if (chosenMod != null)
							{
								equip.AddMod(chosenMod.mod);
								++modded;
							}
						}
					}

					pointsLeft -= 10;
				}
				break;
			// Costs 3 points. Only the five listed attributes are raised, but the points are spent
			// whichever attribute was picked.
			case 1:
				// level up a stat
				if (pointsLeft >= 3)
				{
					CharacterAttribute attribute = Util.GetRandom<CharacterAttribute>(enemy.attributes, Globals.GetInstance().GetDungeonRandom());
					if (attribute != null)
					{
						if (attribute.attributeName == "SHOT" || attribute.attributeName == "HIT" || attribute.attributeName == "OBLIT" || attribute.attributeName == "TINKER" || attribute.attributeName == "SNEAK")
						{
							++attribute.currentValue;
							++buffed;
						}
					}
					pointsLeft -= 3;
				}
				break;
			// The cheapest upgrade: 1 point for +10 max HP.
			case 2:
				// enlarge health
				if (pointsLeft >= 1)
				{
					CharacterAttribute health = enemy.GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("MAX_HP"));
					health.currentValue += 10f;
					++healthful;
					--pointsLeft;
				}
				break;
			// Picks a weapon from the enemy's loot tables and adds it only if the inventory lacks
			// that prefab. The point is spent either way.
			case 3:
				List<BaseItem> possibleWeapons = new List<BaseItem>();
				_GetAddableWeapons(enemy.GetInventory().gameObject, possibleWeapons);
				BaseItem weapon = Util.GetRandom<BaseItem>(possibleWeapons, Globals.GetInstance().GetDungeonRandom());
				if (weapon != null)
				{
					if (enemy.GetInventory().GetItemByPrefab(weapon.GetPrefab()) == false)
					{
						enemy.GetInventory().AddItem(weapon, false);
						++kitted;
					}
				}
				--pointsLeft;
				break;
			default:
				--pointsLeft;
				break;
			}
		}


		// Every category tied for the highest count adds its prefix, and each later prefix goes in
		// front. A modded count of 3 tied with a healthful count of 3 gives "Tough Modded-out X".
		// A count over 20 adds Legendary first, so it ends up nearest the name.
		int maxValue = Mathf.Max(new int[] { modded, buffed, healthful, kitted });
		if (maxValue > 0)
		{
			if (maxValue > 20)
			{
				enemy.characterName = "Legendary " + enemy.characterName;
			}
			if (maxValue == modded)
			{
				enemy.characterName = "Modded-out " + enemy.characterName;
			}
			if (maxValue == buffed)
			{
				enemy.characterName = "Buff " + enemy.characterName;
			}
			if (maxValue == healthful)
			{
				enemy.characterName = "Tough " + enemy.characterName;
			}
			if (maxValue == kitted)
			{
				enemy.characterName = "Kitted-out " + enemy.characterName;
			}
		}

		// Stats are recalculated before HP is refilled, so the raised max HP applies and the enemy
		// starts at full health.
		enemy.SetName(enemy.characterName);
		enemy.RecalculateStats();
		enemy.currentHP = enemy.GetMaxHP();
		enemy.ResetContextTags();
	}

	/// <summary>
	/// Collects Weapon items from LootRoll initializers and recurses into the loot-list objects of
	/// AddListedLoot, so nested tables are searched too; an item found twice is added twice.
	/// </summary>
	protected void _GetAddableWeapons(GameObject container, List<BaseItem> items)
	{
		foreach (InventoryInitializer initializer in container.GetComponents<InventoryInitializer>())
		{
			if (initializer is LootRoll)
			{
				foreach (BaseItem item in (initializer as LootRoll).items)
				{
					if (item is Weapon)
					{
						items.Add(item);
					}
				}
			}
			else if (initializer is AddListedLoot)
			{
				_GetAddableWeapons((initializer as AddListedLoot).lootList, items);
			}
		}
	}
}

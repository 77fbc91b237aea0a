/*
 * Defines a level type whose content pools merge its own lists with those of sourceLevelTypes and
 * their floor types not marked entranceRoomOnly, each pool built and cached on first request.
 * Initialize uses the infinite seed to pick a tint, a clutter source and a light hue, and at level
 * 1 or below it creates the static faction spawn weights. On later levels it drifts those weights.
 * GetRandomEnemy picks a faction by weight and then a monster of that faction. ProcessEnemy turns
 * difficulty above an enemy's rank into points spent on mods, attributes, health and weapons, then
 * renames the enemy after its largest category.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InfiniteLevelType : LevelType
{
	public Room coolerStartRoom;

	public Room floorStartRoom;

	public Room playerWakeupRoom;

	public Room barRoom;

	public List<LevelType> sourceLevelTypes;

	/// <summary>
	/// Static so the weights carry from level to level; Initialize rebuilds them at level 1 or
	/// below and adjusts them afterwards.
	/// </summary>
	public static Dictionary<Faction, float> spawnFactionModifiers;

	protected List<Enemy> _monsterPool;

	protected List<AudioClip> _musicPool;

	protected List<Room> _roomPool;

	protected List<WallTextureDefinition> _wallTextureSetPool;

	protected List<SpawnableItem> _randomObjectPool;

	/// <summary>
	/// Gives a fixed iteration order for both the per-level drift and the weighted faction pick.
	/// </summary>
	public static List<Faction> factionOrder;

	public Cutscene coolerStartCutscene;

	/// <summary>
	/// Highest difficultyRank seen among floor-type monsters, set only as a side effect of building
	/// the monster pool.
	/// </summary>
	protected float _maxEnemyRank;

	public override void Initialize()
	{
		// Lerp clamps its factor, so the chance rises toward 1 and reaches it at level 12: at
		// level 6 it sits halfway between the base value and 1.
		variantChance = Mathf.Lerp(variantChance, 1f, Globals.GetInstance().level / 12f);
		if (Globals.GetInstance().level <= 1)
		{
			variantChance = 0.0f;
		}
		base.Initialize();
		levelSubname = "Cooler CA-" + Globals.GetInstance().GetInfiniteSeed() + "...?";
		// Seeded by the infinite seed, so a given seed yields the same tint, clutter source and
		// first faction weights; reordering the draws below changes which values a seed produces.
		SeededRandom seededRandom = new SeededRandom(Globals.GetInstance().GetInfiniteSeed());
		Color tint = new HSBColor(seededRandom.Range(0.0f, 1f), 1f, 1f).ToColor();
		Color lightTint = new Color();
		// Both branches shift the hue by 0.8 to 1.2 turns, wrapped by % 1: hue 0.5 plus 0.9 gives
		// 1.4, which wraps to 0.4.
		switch (seededRandom.Range(0, 2))
		{
		case 0:
		{
			HSBColor shiftedHsb = new HSBColor(tint);
			shiftedHsb.h = (shiftedHsb.h + seededRandom.Range(0.8f, 1.2f)) % 1f;
			lightTint = shiftedHsb.ToColor();
			break;
		}
		case 1:
		{
			HSBColor shiftedHsb = new HSBColor(tint);
			shiftedHsb.h = (shiftedHsb.h + seededRandom.Range(0.8f, 1.2f)) % 1f;
			lightTint = shiftedHsb.ToColor();
			break;
		}
		}
		coolerTint = tint;
		if (Globals.GetInstance().level <= 1)
		{
			spawnFactionModifiers = new Dictionary<Faction, float>();
			factionOrder = new List<Faction>();
			foreach (Enemy monster in GetMonsterPool())
			{
				if (monster.faction != null && !spawnFactionModifiers.ContainsKey(monster.faction))
				{
					// Squaring biases weights low: a roll of 0.5 becomes 0.25.
					float modifier = Mathf.Pow(seededRandom.Range(0.0f, 1f), 2f);
					spawnFactionModifiers[monster.faction] = modifier;
					factionOrder.Add(monster.faction);
				}
			}
		}
		else
		{
			foreach (Faction faction in factionOrder)
			{
				// Draws from the dungeon random, not the seed; each weight moves by -0.1 to 0.2
				// and is clamped, so 0.9 plus 0.2 stays at 1.
				spawnFactionModifiers[faction] = Mathf.Clamp(spawnFactionModifiers[faction] + Globals.GetInstance().GetDungeonRandom().Range(-0.1f, 0.2f), 0f, 1f);
			}
		}
		// Only source level types with clutterPrefabs set can donate clutter; the seed picks one
		// of them.
		List<LevelType> clutterSources = new List<LevelType>();
		foreach (LevelType sourceLevelType in sourceLevelTypes)
		{
			if (sourceLevelType.clutterPrefabs != null)
			{
				clutterSources.Add(sourceLevelType);
			}
		}
		LevelType clutterSource = seededRandom.GetRandom(clutterSources);
		clutterSources.Clear();
		ceilingClutterPrefabs = clutterSource.ceilingClutterPrefabs;
		clutterPrefabs = clutterSource.clutterPrefabs;
		// Needs a scene object named "Directional light"; only its hue is replaced, so its
		// saturation and brightness stay, and the three ambient colors take the same hue.
		Light directionalLight = GameObject.Find("Directional light").GetComponent<Light>();
		HSBColor lightHsb = new HSBColor(directionalLight.color);
		lightHsb.h = new HSBColor(lightTint).h;
		directionalLight.color = lightHsb.ToColor();
		HSBColor ambientHsb = new HSBColor(groundColor);
		ambientHsb.h = lightHsb.h;
		groundColor = ambientHsb.ToColor();
		ambientHsb = new HSBColor(equatorColor);
		ambientHsb.h = lightHsb.h;
		equatorColor = ambientHsb.ToColor();
		ambientHsb = new HSBColor(skyColor);
		ambientHsb.h = lightHsb.h;
		skyColor = ambientHsb.ToColor();
	}

	public override void ProcessEnemy(Enemy enemy)
	{
		// Example: difficulty 5 against rank 2 gives 5 - 2 - 1 = 2, so 4 points before the room
		// bonus; 1 or less means no upgrades.
		float current = Globals.GetInstance().GetDungeon().GetCurrentDifficultyLevel(false, Globals.GetInstance().enemyDifficultyBonus) - enemy.GetDifficultyRank();
		current--;
		if (current <= 0.0)
		{
			return;
		}
		int modCount = 0;
		int attributeCount = 0;
		int healthCount = 0;
		int weaponCount = 0;
		Room roomAtPosition = Globals.GetInstance().GetDungeon().GetRoomAtPosition(enemy.transform.position);
		// The room adds a random 0 to its difficulty bonus, floored.
		int points = Mathf.FloorToInt(Mathf.Pow(current, 2f));
		if (roomAtPosition != null)
		{
			points += Mathf.FloorToInt(Globals.GetInstance().GetDungeonRandom().Range(0f, roomAtPosition.GetDifficultyBonus()));
		}
		while (points > 0)
		{
			// Each point-spending roll picks one of four categories.
			switch (Globals.GetInstance().GetDungeonRandom().Range(0, 4))
			{
			case 0:
			{
				// A mod costs 3 points, which are deducted even when nothing is applied; a mod is
				// considered only for equipment that has none yet.
				if (points >= 3)
				{
					BaseEquipment equipment = enemy.GetEquippedItems().GetRandom(Globals.GetInstance().GetDungeonRandom());
					if (equipment != null && equipment.GetMods().Count == 0)
					{
						List<BaseItem> candidates = new List<BaseItem>();
						if (equipment != null)
						{
							foreach (BaseItem item in Globals.GetInstance().GetItems())
							{
								ModItem modItem = item as ModItem;
								if (modItem != null && !(modItem.GetWeight(false) <= 0f) && modItem.mod.CanModEquipment(equipment))
								{
									candidates.Add(modItem);
								}
							}
							ModItem chosenMod = candidates.GetRandom(Globals.GetInstance().GetDungeonRandom()) as ModItem;
							if (chosenMod != null)
							{
								equipment.AddMod(chosenMod.mod);
								modCount++;
							}
						}
					}
				}
				points -= 3;
				break;
			}
			case 1:
			{
				CharacterAttribute randomAttribute = enemy.attributes.GetRandom(Globals.GetInstance().GetDungeonRandom());
				// Only these five attribute names are raised; any other attribute still uses up
				// the point.
				if (randomAttribute != null && (randomAttribute.attributeName == "SHOT" || randomAttribute.attributeName == "HIT" || randomAttribute.attributeName == "OBLIT" || randomAttribute.attributeName == "TINKER" || randomAttribute.attributeName == "SNEAK"))
				{
					randomAttribute.currentValue++;
					attributeCount++;
				}
				points--;
				break;
			}
			case 2:
			{
				CharacterAttribute attribute = enemy.GetAttribute(CharacterAttributeManager.GetInstance().GetAttributeIndex("MAX_HP"));
				// Each pick adds 10 to max HP.
				attribute.currentValue += 10f;
				healthCount++;
				points--;
				break;
			}
			case 3:
			{
				List<BaseItem> weapons = new List<BaseItem>();
				_GetAddableWeapons(enemy.GetInventory().gameObject, weapons);
				BaseItem weapon = weapons.GetRandom(Globals.GetInstance().GetDungeonRandom());
				// Adds the weapon only when the inventory lacks one from the same prefab.
				if (weapon != null && !enemy.GetInventory().GetItemByPrefab(weapon.GetPrefab()))
				{
					enemy.GetInventory().AddItem(weapon, false);
					weaponCount++;
				}
				points--;
				break;
			}
			default:
				points--;
				break;
			}
		}
		// Prefixes are prepended, so later ones read first: with healthCount 25 as the highest,
		// the name becomes "Tough Legendary X". Ties add one prefix per tied category.
		int highest = Mathf.Max(modCount, attributeCount, healthCount, weaponCount);
		if (highest > 0)
		{
			if (highest > 20)
			{
				enemy.characterName = "Legendary " + enemy.characterName;
			}
			if (highest == modCount)
			{
				enemy.characterName = "Modded-out " + enemy.characterName;
			}
			if (highest == attributeCount)
			{
				enemy.characterName = "Buff " + enemy.characterName;
			}
			if (highest == healthCount)
			{
				enemy.characterName = "Tough " + enemy.characterName;
			}
			if (highest == weaponCount)
			{
				enemy.characterName = "Kitted-out " + enemy.characterName;
			}
		}
		// Stats are recalculated before HP is set, so the enemy starts at its new maximum.
		enemy.SetName(enemy.characterName);
		enemy.RecalculateStats();
		enemy.currentHP = enemy.GetMaxHP();
		enemy.ResetContextTags();
	}

	/// <summary>
	/// Ordering for factions by factionName, usable as a List.Sort comparison.
	/// </summary>
	public int SortFactionsByName(Faction a, Faction b)
	{
		return a.factionName.CompareTo(b.factionName);
	}

	public override Enemy GetRandomEnemy()
	{
		// Cumulative pick: with weights A 0.2 and B 0.5, a roll of 0.6 becomes 0.4 after A and
		// -0.1 after B, so B is chosen.
		float totalWeight = 0f;
		foreach (Faction orderedFaction in factionOrder)
		{
			totalWeight += spawnFactionModifiers[orderedFaction];
		}
		float roll = Globals.GetInstance().GetDungeonRandom().Range(0f, totalWeight);
		Faction faction = null;
		foreach (Faction candidate in factionOrder)
		{
			roll -= spawnFactionModifiers[candidate];
			// If no faction brings the roll to zero, faction stays null and the table gathers
			// monsters whose faction is null.
			if (roll <= 0f)
			{
				faction = candidate;
				break;
			}
		}
		WeightedTable<Enemy> weightedTable = new WeightedTable<Enemy>();
		foreach (Enemy monster in GetMonsterPool())
		{
			if (monster.faction != faction)
			{
				continue;
			}
			weightedTable.AddItem(monster);
		}
		// Only logs; the table's pick is still returned.
		if (weightedTable.Count == 0 || weightedTable.weight <= 0.01f)
		{
			Debug.Log("Should have generated a random waster.");
		}
		return weightedTable.GetRandom(Globals.GetInstance().GetDungeonRandom());
	}

	public override float GetEnemySpawnWeightModifier(Enemy enemy)
	{
		// Difficulty is capped at _maxEnemyRank. Ranks above it are scaled by 0.33 per step and
		// ranks at or below by 0.66: rank 4 at difficulty 2 gives about 0.109, rank 1 gives 0.66.
		float rankDifference = enemy.GetDifficultyRank() - Mathf.Min(Globals.GetInstance().GetDungeon().GetCurrentDifficultyLevel(false, Globals.GetInstance().enemyDifficultyBonus), _maxEnemyRank);
		rankDifference = ((!(rankDifference > 0f)) ? Mathf.Pow(0.66f, Mathf.Abs(rankDifference)) : Mathf.Pow(0.33f, Mathf.Abs(rankDifference)));
		return rankDifference * (enemy.spawnWeight + enemy.difficultyWeightBonus * Globals.GetInstance().GetDungeon().GetCurrentRoomDifficulty());
	}

	public override Color GetBlackColor()
	{
		// A near-black color carrying the cooler tint's hue.
		HSBColor hsb = new HSBColor(GetCoolerTint());
		hsb.s = 1f;
		hsb.b = 0.04f;
		return hsb.ToColor();
	}

	public override int GetFloorComplexity()
	{
		int dungeonLevel = Globals.GetInstance().GetDungeon().GetDungeonLevel() - 1;
		return 3;
	}

	/// <summary>
	/// The first dungeon level plays the cooler start cutscene, placed at the player's position and
	/// rotation, so a player must exist there.
	/// </summary>
	public override Cutscene GetStartCutscene()
	{
		int dungeonLevel = Globals.GetInstance().GetDungeon().GetDungeonLevel() - 1;
		if (dungeonLevel == 0)
		{
			coolerStartCutscene.transform.position = Globals.GetInstance().GetPlayer().transform.position;
			coolerStartCutscene.transform.rotation = Globals.GetInstance().GetPlayer().transform.rotation;
			return coolerStartCutscene;
		}
		if (Globals.GetInstance().GetPlayer() != null && Globals.GetInstance().GetPlayer().HasKey("passed_out"))
		{
			return null;
		}
		return startCutscene;
	}

	/// <summary>
	/// Waking from passing out takes precedence over the level 1 cooler start room.
	/// </summary>
	public override Room GetEntranceRoom()
	{
		if (Globals.GetInstance().GetPlayer() != null && Globals.GetInstance().GetPlayer().HasKey("passed_out"))
		{
			return playerWakeupRoom;
		}
		if (Globals.GetInstance().level == 1)
		{
			return coolerStartRoom;
		}
		return floorStartRoom;
	}

	public override Room GetExitRoom()
	{
		int dungeonLevel = Globals.GetInstance().GetDungeon().GetDungeonLevel() - 1;
		// Zero-based levels 2, 5, 8 and so on, which are levels 3, 6 and 9, end in the bar room.
		if (dungeonLevel % 3 == 2)
		{
			return barRoom;
		}
		return null;
	}

	public override List<Room> GetRoomPool()
	{
		// Built once and cached; later changes to the source lists are not picked up.
		if (_roomPool == null)
		{
			_roomPool = new List<Room>();
			_roomPool.AddRange(rooms);
			foreach (LevelType sourceLevelType in sourceLevelTypes)
			{
				foreach (Room room in sourceLevelType.rooms)
				{
					if (!_roomPool.Contains(room))
					{
						_roomPool.Add(room);
					}
				}
				foreach (FloorType floorType in sourceLevelType.floorTypes)
				{
					if (floorType.entranceRoomOnly)
					{
						continue;
					}
					foreach (Room floorRoom in floorType.GetRoomPool())
					{
						if (!_roomPool.Contains(floorRoom))
						{
							_roomPool.Add(floorRoom);
						}
					}
				}
			}
		}
		return _roomPool;
	}

	public override List<SpawnableItem> GetRandomObjectPool()
	{
		if (_randomObjectPool == null)
		{
			// Starts from this level type's own list and adds each source entry not yet present.
			_randomObjectPool = new List<SpawnableItem>(randomObjectPool);
			foreach (LevelType sourceLevelType in sourceLevelTypes)
			{
				foreach (SpawnableItem spawnable in sourceLevelType.randomObjectPool)
				{
					if (!_randomObjectPool.Contains(spawnable))
					{
						_randomObjectPool.Add(spawnable);
					}
				}
				foreach (FloorType floorType in sourceLevelType.floorTypes)
				{
					if (floorType.entranceRoomOnly)
					{
						continue;
					}
					foreach (SpawnableItem floorSpawnable in floorType.GetRandomObjectPool())
					{
						if (!_randomObjectPool.Contains(floorSpawnable))
						{
							_randomObjectPool.Add(floorSpawnable);
						}
					}
				}
			}
		}
		return _randomObjectPool;
	}

	public override AudioClip GetMusic()
	{
		// Music comes only from floor types; a fresh random clip is drawn on each call.
		if (_musicPool == null)
		{
			_musicPool = new List<AudioClip>();
			foreach (LevelType sourceLevelType in sourceLevelTypes)
			{
				foreach (FloorType floorType in sourceLevelType.floorTypes)
				{
					if (floorType.entranceRoomOnly)
					{
						continue;
					}
					AudioClip music = floorType.GetMusic();
					if (music != null && !_musicPool.Contains(music))
					{
						_musicPool.Add(music);
					}
				}
			}
		}
		return _musicPool.GetRandom(Globals.GetInstance().GetDungeonRandom());
	}

	public override List<Enemy> GetMonsterPool()
	{
		// Monsters come from this type, the source level types and their floor types; building the
		// pool also updates _maxEnemyRank.
		if (_monsterPool == null)
		{
			_monsterPool = new List<Enemy>();
			_monsterPool.AddRange(monsters);
			foreach (LevelType sourceLevelType in sourceLevelTypes)
			{
				foreach (Enemy monster in sourceLevelType.monsters)
				{
					if (!_monsterPool.Contains(monster))
					{
						_monsterPool.Add(monster);
					}
				}
				foreach (FloorType floorType in sourceLevelType.floorTypes)
				{
					if (floorType.entranceRoomOnly)
					{
						continue;
					}
					foreach (Enemy floorMonster in floorType.GetMonsterPool())
					{
						if (!_monsterPool.Contains(floorMonster))
						{
							_monsterPool.Add(floorMonster);
							if (floorMonster.difficultyRank > _maxEnemyRank)
							{
								_maxEnemyRank = floorMonster.difficultyRank;
							}
						}
					}
				}
			}
		}
		return _monsterPool;
	}

	public override List<WallTextureDefinition> GetWallTextureSets()
	{
		// Merges wall texture sets in the same order as the other pools, skipping duplicates.
		if (_wallTextureSetPool == null)
		{
			_wallTextureSetPool = new List<WallTextureDefinition>();
			_wallTextureSetPool.AddRange(wallTextureDefinitions);
			foreach (LevelType sourceLevelType in sourceLevelTypes)
			{
				foreach (WallTextureDefinition wallTextureDefinition in sourceLevelType.wallTextureDefinitions)
				{
					if (!_wallTextureSetPool.Contains(wallTextureDefinition))
					{
						_wallTextureSetPool.Add(wallTextureDefinition);
					}
				}
				foreach (FloorType floorType in sourceLevelType.floorTypes)
				{
					if (floorType.entranceRoomOnly)
					{
						continue;
					}
					foreach (WallTextureDefinition floorDefinition in floorType.GetWallTextureSets())
					{
						if (!_wallTextureSetPool.Contains(floorDefinition))
						{
							_wallTextureSetPool.Add(floorDefinition);
						}
					}
				}
			}
		}
		return _wallTextureSetPool;
	}
}

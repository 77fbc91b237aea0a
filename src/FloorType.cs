/*
 * Holds the settings for one dungeon floor and resolves each of them through an optional template.
 * The template's floorType is another FloorType, so every getter recurses down the template chain.
 * Single values such as rooms, music and names take the template's answer when it is non-null,
 * non-empty or true, and otherwise use this floor's field. The room, monster and topic pools join
 * this floor's list with the template's. Wall textures and random objects use the template's list
 * whenever it is non-empty. LevelType calls these getters for the floor it picks by dungeon level.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FloorType
{
	[SerializeField] public FloorTypeTemplate template;
	[SerializeField] public Room entranceRoom;
	[SerializeField] public Room exitRoom;
	[SerializeField] public bool entranceRoomOnly;
	[SerializeField] public bool overrideBlackColor;
	[SerializeField] public Color blackColor;
	[SerializeField] public AudioClip music;
	[SerializeField] public List<Topic> computerTopics;
	[SerializeField] public bool overrideFog;
	[SerializeField] public Color fogColor;
	[SerializeField] public Enemy hunter;
	[SerializeField] public List<WallTextureDefinition> wallTextureDefinitions;
	[SerializeField] public string saveableAreaName;
	[SerializeField] public List<SpawnableItem> randomObjectPool;

	[SerializeField] public string floorName = string.Empty;
	[SerializeField] public string areaName = string.Empty;
	[SerializeField] public int floorComplexity = 1;
	[SerializeField] public string dungeonTags = string.Empty;
	[SerializeField] public List<Enemy> monsters;
	[SerializeField] public List<Room> rooms;
	[SerializeField] public float fogDensity = 0.025f;

	public int GetFloorComplexity()
	{
		return floorComplexity;
	}

	/// <summary>
	/// The template is asked before this floor's own field, and it does the same with its own
	/// template, so the deepest template in the chain that has a room set decides.
	/// </summary>
	public Room GetEntranceRoom()
	{
		if (template != null)
		{
			Room output = template.floorType.GetEntranceRoom();
			if (output != null)
			{
				return output;
			}
		}

		return entranceRoom;
	}

	public AudioClip GetMusic()
	{
		if (template != null)
		{
			AudioClip clip = template.floorType.GetMusic();
			if (clip != null)
			{
				return clip;
			}
		}

		return music;
	}

	/// <summary>
	/// The template's color is used only when that template sets its own overrideBlackColor. This
	/// floor's override replaces even that, and with neither set the caller's original color comes
	/// back unchanged.
	/// </summary>
	public Color GetBlackColor(Color original)
	{
		Color output = original;

		if (template != null)
		{
			if (template.floorType.overrideBlackColor)
			{
				output = template.floorType.GetBlackColor(original);
			}
		}

		if (overrideBlackColor)
		{
			output = blackColor;
		}

		return output;
	}

	public Enemy GetHunter(Enemy original)
	{
		Enemy output = hunter;
		if (template != null)
		{
			output = template.floorType.GetHunter(original);
		}
		if (original != null && output == null)
		{
			return null;
		}
		
		return hunter;
	}

	public Room GetExitRoom()
	{
		if (template != null)
		{
			Room output = template.floorType.GetExitRoom();
			if (output != null)
			{
				return output;
			}
		}

		return exitRoom;
	}

	/// <summary>
	/// True if this floor or any template in its chain sets entranceRoomOnly; a false value never
	/// masks a true one.
	/// </summary>
	public bool GetEntranceRoomOnly()
	{
		if (template != null)
		{
			bool output = template.floorType.GetEntranceRoomOnly();
			if (output)
			{
				return output;
			}
		}

		return entranceRoomOnly;
	}

	/// <summary>
	/// This floor's rooms come first, then the template chain's, and duplicates are kept; LevelType
	/// removes them when it merges pools.
	/// </summary>
	public virtual List<Room> GetRoomPool()
	{
		List<Room> pool = new List<Room>();
		pool.AddRange(rooms);

		if (template != null)
		{
			pool.AddRange(template.floorType.GetRoomPool());
		}

		return pool;
	}


	public virtual List<Enemy> GetMonsterPool()
	{
		List<Enemy> pool = new List<Enemy>();
		pool.AddRange(monsters);

		if (template != null)
		{
			pool.AddRange(template.floorType.GetMonsterPool());
		}

		return pool;
	}

	public List<Topic> GetComputerTopics()
	{
		List<Topic> output = new List<Topic>();
		output.AddRange(computerTopics);

		if (template != null)
		{
			output.AddRange(template.floorType.GetComputerTopics());
		}

		return output;
	}

	/// <summary>
	/// An empty result from the template chain falls back to this floor's areaName; GetLevelName
	/// below works the same way with floorName.
	/// </summary>
	public string GetAreaName()
	{
		string output = string.Empty;
		if (template != null)
		{
			output = template.floorType.GetAreaName();
		}
		if (output == string.Empty)
		{
			output = areaName;
		}

		return output;
	}

	public string GetLevelName()
	{
		string output = string.Empty;
		if (template != null)
		{
			output = template.floorType.GetLevelName();
		}
		if (output == string.Empty)
		{
			output = floorName;
		}

		return output;
	}

	/// <summary>
	/// Template tags come before this floor's own. Each entry is lowercased and trimmed, so " Ice,
	/// Dark" gives "ice" and "dark".
	/// </summary>
	public List<string> GetDungeonTags()
	{
		List<string> output = new List<string>();
		if (template != null)
		{
			output.AddRange(template.floorType.GetDungeonTags());
		}
		output.AddRange(dungeonTags.Split(','));
		for (int i = 0; i < output.Count; ++i)
		{
			output[i] = output[i].ToLower().Trim();
		}
		return output;
	}

	/// <summary>
	/// A non-empty template list replaces this floor's list outright, and the two are never merged;
	/// GetRandomObjectPool below follows the same rule.
	/// </summary>
	public List<WallTextureDefinition> GetWallTextureSets()
	{
		if (template != null)
		{
			if (template.floorType.GetWallTextureSets().Count > 0)
			{
				return template.floorType.GetWallTextureSets();
			}
		}

		return wallTextureDefinitions;
	}

	public List<SpawnableItem> GetRandomObjectPool()
	{
		if (template != null)
		{
			if (template.floorType.GetRandomObjectPool().Count > 0)
			{
				return template.floorType.GetRandomObjectPool();
			}
		}

		return randomObjectPool;
	}
	/// <summary>
	/// Unlike the other getters, this floor's own name wins when it is set, and the template is
	/// asked only when it is null or empty.
	/// </summary>
	public string GetSaveableAreaName()
	{
		if (string.IsNullOrEmpty(saveableAreaName) && template != null)
		{
			return template.floorType.GetSaveableAreaName();
		}

		return saveableAreaName;
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Gives an item a spawn weight that depends on the current dungeon. Per-dungeon weight entries are
/// tried in order against the level type's tags, and the first entry whose tag set matches supplies
/// the base weight. Otherwise the item's own itemWeight is used. Either base weight is raised by
/// difficultyWeightBonus times the current room difficulty.
/// </summary>
public class SpawnableItem : MonoBehaviour, ITaggable, IWeightedItem
{
	public List<DungeonSpawnWeight> dungeonSpawnWeights;
	public string contextTags = string.Empty;
	public float itemWeight = 1f;
	public float difficultyWeightBonus = 0f; // how the difficulty of the dungeon affects this item's spawn rate
	public string requiredRoomTags = string.Empty;
	public string requiredFlags = string.Empty;

	public bool HasItemTag(string item_tag)
	{
		// This is a substring test on the raw tag string, so "fire" also matches a tag of
		// "campfire".
		return this.contextTags.Contains(item_tag);
	}
	
	public float GetWeight(bool apply_modifiers=true)
	{
		foreach (DungeonSpawnWeight dungeon_weight in this.dungeonSpawnWeights)
		{
			bool missing_tag = false;
			
			// Tags are comma-separated, and empty entries are skipped. A leading "!" means the tag
			// must be absent. For example, "cave,!boss" matches a level tagged cave but not boss.
			foreach (string tag in dungeon_weight.requiredDungeonTagSets.Split(','))
			{
				string cleaned_tag = tag;
				if (tag.Length > 0)
				{
					bool should_have = true;
					if (tag[0] == '!')
					{
						cleaned_tag = cleaned_tag.Substring(1);
						should_have = false;
					}
					// Only the tag from this entry is lowercased before the lookup.
					if (Globals.GetInstance().GetDungeon().GetLevelType().GetDungeonTags().Contains(cleaned_tag.ToLower()) != should_have)
					{
						missing_tag = true;
						break;
					}
				}
			}
			if (missing_tag)
				continue;
			
			// Example: an entry weight of 1 with a bonus of 0.5 in a room of difficulty 4 gives 1
			// + 0.5 × 4 = 3.
			return dungeon_weight.itemWeight + difficultyWeightBonus*Globals.GetInstance().GetDungeon().GetCurrentRoomDifficulty();
		}
		return itemWeight + difficultyWeightBonus*Globals.GetInstance().GetDungeon().GetCurrentRoomDifficulty();
	}
}

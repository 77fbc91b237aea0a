/*
 * A serializable per-dungeon override of an item's level and weight. BaseItem.GetWeight uses it
 * when every comma-separated tag in requiredDungeonTagSets is in the current dungeon's tags.
 */
using UnityEngine;

[System.Serializable]
public class DungeonSpawnWeight {
    public string requiredDungeonTagSets;
    public float itemLevel;
    public float itemWeight;
    
    public DungeonSpawnWeight() {
    }

    public static DungeonSpawnWeight Create(string required_tags, float item_level, float item_weight) {
      return new DungeonSpawnWeight{
        requiredDungeonTagSets=required_tags,
        itemLevel=item_level,
        itemWeight=item_weight,
      };
    }
}

/*
 * Places one random ceiling clutter prefab where a ray from this marker meets the ceiling. Start
 * casts up to 10 units along forward against the Ceiling layer. It fills a WeightedTable with the
 * level type's ceilingClutterPrefabs, draws one with GetDungeonRandom, and instantiates it at the
 * hit point under the enclosing Room if there is one. Nothing spawns when the ray misses or no
 * prefab is drawn.
 */
using UnityEngine;

public class CeilingSpawn : MonoBehaviour {
    protected Dungeon _dungeon;

    /// <summary>
    /// The editor gizmo shows the marker and the direction of its cast.
    /// </summary>
    public void OnDrawGizmos() {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, .5f);
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * 1.75f);
    }
    public void Start() {
        _dungeon = FindObjectOfType<Dungeon>();
        RaycastHit info;
        if (Physics.Raycast(transform.position, transform.forward, out info, 10.0f, 1 << LayerMask.NameToLayer("Ceiling"))) {
            WeightedTable<SpawnableItem> weighted_spawns = new WeightedTable<SpawnableItem>();
            foreach (SpawnableItem spawn in _dungeon.GetLevelType().ceilingClutterPrefabs) {
                weighted_spawns.AddItem(spawn);
            }
            SpawnableItem prefab = weighted_spawns.GetRandom(Globals.GetInstance().GetDungeonRandom());
            GameObject object_to_spawn = null;
            if (prefab != null) {
                object_to_spawn = prefab.gameObject;
            }
            if (object_to_spawn != null) {
                GameObject game_object = Instantiate<GameObject>(object_to_spawn);
                if (game_object != null) {
                    game_object.transform.position = info.point;
                    Room room = GetComponentInParent<Room>();
                    if (room != null) {
                        game_object.transform.parent = room.transform;
                    }
                }
            }
        }
    }
}

/*
 * Represents one placeable room of a grid-based dungeon: its size in grid cells, the tag and
 * weight data used when rooms are chosen, and the runtime state for activation and visibility
 * culling. GetBounds builds a cached box from the grid footprint plus the height of the batchable
 * renderers, and SetupSectors hands that box to a SECTR sector. GetOccupiedSpaces gives the world
 * centres of the cells the room fills. StoreLevelRenderers takes a snapshot of the renderers and
 * lights that UpdateVisibility later switches, so it has to run while they are still enabled.
 * Activate spreads once through connectedRooms and fires the queued callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

[SelectionBase]
public class Room : MonoBehaviour, IWeightedItem
{
    public delegate void Callback();

    /// <summary>
    /// Callbacks queued until the first Activate; they are cleared once they have run.
    /// </summary>
    protected Room.Callback _onRoomActivation;

    public string roomName = string.Empty;
    public float weight = 1.0f;
    public float roomNameWeight = 0;

    /// <summary>
    /// Measured along the room's own right axis; roomLength runs along its forward axis, which is
    /// world z when the room is unrotated.
    /// </summary>
    public int roomWidth = 1; // x
    public int roomLength = 1; // y

    public List<BaseCullable> cullables = new List<BaseCullable>();

    public string contextTags = string.Empty;
    public string requiredDungeonTags = string.Empty;
    public string requiredFlags = string.Empty;
    public int maxInstanceCount = -1;
    public bool visible = true;

    /// <summary>
    /// visible is the requested state, while _visible is the state last applied to renderers and
    /// lights; UpdateVisibility only touches them when the two differ.
    /// </summary>
    protected bool _visible = true;

    /// <summary>
    /// Cached by GetBounds; _boundsSet is only cleared in Awake.
    /// </summary>
    protected Bounds _bounds;
    protected bool _activated = false;
    protected SECTR_Sector _sector = null;

    // Used by level generation!
    public bool processed = false;
    public int depth = 0;
    public bool isMainPath = false;
    public List<Room> connectedRooms = new List<Room>();
    public List<Room> adjacentRooms = new List<Room>();

    public int lockTotal;
    public float difficultyBonus;
    public List<Room> visibleRooms = new List<Room>();
    public List<MeshRenderer> meshRenderers = new List<MeshRenderer>();
    public List<Light> lights = new List<Light>();
    protected bool _boundsSet = false;

    public GameObject entityContainer;
    public WallTextureDefinition wallTextureSet;

    public Room prefab;

    public List<RoomExit> exits = new List<RoomExit>();

    public Room()
    {
    }

    /// <summary>
    /// Returns the raw weight; apply_modifiers has no effect here.
    /// </summary>
    public float GetWeight(bool apply_modifiers = true)
    {
        return this.weight;
    }

    /// <summary>
    /// Falls back to the room itself when no prefab reference is set, so the result is never null.
    /// </summary>
    public Room GetPrefab()
    {
        if (this.prefab == null)
        {
            return this;
        }

        return this.prefab;
    }

    public void Awake()
    {
        // Child container for spawned entities; the bounds cache is also reset so GetBounds
        // recalculates for this instance.
        this.entityContainer = new GameObject("Entity Container");
        this.entityContainer.transform.parent = this.transform;
        Util.InitializeTransform(this.entityContainer);

        this._boundsSet = false;
        this._bounds = new Bounds();
    }

    public void SetupSectors()
    {
        // The sector is added only once, so repeated calls reuse the same component.
        if (this._sector == null)
        {
            this._sector = this.gameObject.AddComponent<SECTR_Sector>();
        }

        this._sector.ChildCulling = SECTR_Member.ChildCullModes.Group;
        this._sector.BoundsUpdateMode = SECTR_Member.BoundsUpdateModes.Static;
        // The room's computed box replaces the sector's own bounds, and static mode keeps it
        // fixed.
        this._sector.BoundsOverride = this.GetBounds();
        this._sector.OverrideBounds = true;
        this._sector.ForceUpdate(true); //do this after setting bounds
    }

    public Bounds GetBounds()
    {
        // Computed once; moving or rotating the room afterwards is not reflected until Awake
        // clears the flag.
        if (this._boundsSet == false)
        {
            // The height range starts at the room's origin and widens to cover every renderer that
            // passes ShouldBeBatched, including renderers on inactive children.
            float lowest_point = this.transform.position.y;
            float highest_point = this.transform.position.y;
            Renderer[] renderers = this.GetComponentsInChildren<Renderer>(true);
            foreach (Renderer renderer in renderers)
            {
                if (Util.ShouldBeBatched(renderer.gameObject))
                {
                    if (renderer.bounds.min.y < lowest_point)
                    {
                        lowest_point = renderer.bounds.min.y;
                    }
                    if (renderer.bounds.max.y > highest_point)
                    {
                        highest_point = renderer.bounds.max.y;
                    }
                }
            }
            // One unit of padding below and above.
            lowest_point -= 1;
            highest_point += 1;
            // Drops the centre from the origin to the padded bottom, so that after adding half the
            // height the centre sits midway between lowest and highest.
            Vector3 local_center = new Vector3(0, lowest_point - this.transform.position.y, 0);
            // The footprint follows the room's own right and forward axes, so rotation can make
            // components negative. Example, unrotated, width 2, length 3, padded height 5, with G
            // the grid unit: size is (2G, 5, 3G), and the centre x is origin x + G while the
            // centre z is origin z + 1.5G.
            Vector3 size = this.transform.right * this.roomWidth * Dungeon.gridUnit + this.roomLength * Dungeon.gridUnit * this.transform.forward + this.transform.up * (highest_point - lowest_point);
            // Extents must be positive, so the size is made absolute; the signed vector is still
            // used to place the centre on the correct side of the origin.
            Vector3 m = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z));
            this._bounds = new Bounds(this.transform.position + size * 0.5f + local_center, m);
            this._bounds.Expand(0.1f);
            this._boundsSet = true;
        }

        return this._bounds;
    }

    public void BatchStaticMeshes()
    {
        // Only descendants that pass the ShouldBeBatched check with false are combined, with this
        // room as the static batch root.
        List<GameObject> descendants = new List<GameObject>();
        GameObject[] array = Util.GetDescendants(this.gameObject);
        foreach (GameObject obj in array)
        {
            if (Util.ShouldBeBatched(obj, false))
            {
                descendants.Add(obj);
            }
        }

        StaticBatchingUtility.Combine(descendants.ToArray(), this.gameObject);
    }

    public void StoreLevelRenderers()
    {
        // Renderers under a BaseCullable, checked from the renderer itself upward, are skipped
        // because cullables get UpdateCull instead. Disabled renderers are skipped, and inactive
        // children are not returned by this lookup. Calling this after the room has been hidden
        // would therefore collect nothing.
        this.meshRenderers.Clear();
        MeshRenderer[] renderers = this.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer renderer in renderers)
        {
            if (renderer.GetComponentInParent<BaseCullable>() != null)
            {
                // This is culled already
                continue;
            }

            if(renderer.enabled == false)
            {
                // No need to count this. It's not visible anyway.
                continue;
            }

            this.meshRenderers.Add(renderer);
        }

        this.lights.Clear();
        Light[] lights = this.GetComponentsInChildren<Light>();
        foreach(Light light in lights)
        {
            if (light.GetComponentInParent<BaseCullable>() != null)
            {
                // This is culled already
                continue;
            }

            if(light.enabled == false)
            {
                // No need to count this. It's not visible anyway.
                continue;
            }

            this.lights.Add(light);
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // The gizmo lines follow world axes regardless of the room's rotation.
        Gizmos.DrawLine(this.transform.position, this.transform.position + Vector3.forward * this.roomLength * Dungeon.gridUnit);
        Gizmos.DrawLine(this.transform.position, this.transform.position + Vector3.right * this.roomWidth * Dungeon.gridUnit);
    }

    /// <summary>
    /// Every tag must match; an empty list matches.
    /// </summary>
    public bool HasTag(List<string> context_tags)
    {
        foreach (string tag in context_tags)
        {
            if (this.HasTag(tag) == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// A leading '!' negates the test, and the test is a substring check on contextTags. Example:
    /// with contextTags "cave,wet", both "wet" and "we" return true, while "!wet" returns false. An
    /// empty tag always matches.
    /// </summary>
    public bool HasTag(string context_tag)
    {
        if (context_tag.Length == 0)
        {
            return true;
        }

        bool not = true;
        if (context_tag[0] == '!')
        {
            context_tag = context_tag.Remove(0, 1);
            not = false;
        }

        return this.contextTags.Contains(context_tag) == not;
    }

    public List<Vector3> GetOccupiedSpaces()
    {
        return this.GetOccupiedSpaces(this.transform.position, this.transform.rotation);
    }

    /// <summary>
    /// Takes the pose as parameters so a placement can be tested before the room is moved. A cell
    /// is skipped when an exclusion area's local x and z, floored in grid units, equal its indices.
    /// Example: width 2, length 1 and no exclusions give local centres (0.5G, 0, 0.5G) and (1.5G,
    /// 0, 0.5G), each rotated and added to position.
    /// </summary>
    public List<Vector3> GetOccupiedSpaces(Vector3 position, Quaternion rotation)
    {
        List<Vector3> occupied_spaces = new List<Vector3>();

        RoomExclusionArea[] exclusion_areas = this.GetComponentsInChildren<RoomExclusionArea>();

        for (int i = 0; i < this.roomWidth; i++)
        {
            for (int j = 0; j < this.roomLength; j++)
            {
                bool overlapping = false;
                foreach (RoomExclusionArea area in exclusion_areas)
                {
                    if (Mathf.FloorToInt(area.transform.localPosition.x / Dungeon.gridUnit) == i &&
                        Mathf.FloorToInt(area.transform.localPosition.z / Dungeon.gridUnit) == j)
                    {
                        overlapping = true;
                        break;
                    }
                }
                if (overlapping == true)
                {
                    continue;
                }

                Vector3 local_offset = new Vector3(0.5f + i, 0.0f, 0.5f + j) * Dungeon.gridUnit;
                Vector3 global_pos = position + (rotation * local_offset);
                occupied_spaces.Add(global_pos);
            }
        }
        return occupied_spaces;
    }

    public void AddRoomActivationCallback(Room.Callback callback)
    {
        // Once the room is activated the callback runs immediately instead of being queued, so
        // late subscribers are still notified once.
        if (this._activated == true)
        {
            callback();
            return;
        }

        this._onRoomActivation += callback;
    }

    public void RemoveRoomActivationCallback(Room.Callback callback)
    {
        this._onRoomActivation -= callback;
    }

    public void Activate()
    {
        if (this._activated == false)
        {
            // The flag is set before neighbours are visited, so a cycle in connectedRooms stops at
            // a room that is already activated.
            this._activated = true;
            foreach (Room r in this.connectedRooms)
            {
                r.Activate();
            }

            if (this._onRoomActivation != null)
            {
                this._onRoomActivation();
            }

            // After the delegate runs, this object and its children receive OnRoomActivation; a
            // receiver is optional.
            this.gameObject.BroadcastMessage("OnRoomActivation", SendMessageOptions.DontRequireReceiver);
            // Cleared so that queued callbacks cannot fire a second time.
            this._onRoomActivation = null;
        }
    }

    public void UpdateVisibility()
    {
        bool should_room_be_visible = this.visible;

        // In procedurally generated levels, a room that the sector reports as not visible is
        // hidden. It still shows when the camera's room lists it as adjacent and one of that
        // room's exits leads into it within 6 units of the main camera, so nearby doorways keep
        // drawing. Other level types use the visible field alone.
        if (Globals.GetInstance().GetDungeon().GetLevelType().IsProcedurallyGenerated() && this._sector.isVisible == false)
        {
            should_room_be_visible = false;
            if (Globals.GetInstance().GetDungeon().cameraContainingRoom != null &&
                Globals.GetInstance().GetDungeon().cameraContainingRoom.adjacentRooms.Contains(this))
            {
                // Draw doorways.
                for (int i = 0; i < Globals.GetInstance().GetDungeon().cameraContainingRoom.exits.Count; i++)
                {
                    RoomExit exit = Globals.GetInstance().GetDungeon().cameraContainingRoom.exits[i];
                    if(exit.destination == null)
                    {
                        continue;
                    }
                    if(exit.destination.room != this)
                    {
                        continue;
                    }
                    if (Vector3.Distance(exit.transform.position, Globals.GetInstance().GetMainCamera().transform.position) <= 6.0f)
                    {
                        should_room_be_visible = true;
                        break;
                    }
                }
            }
        }

        if (should_room_be_visible != this._visible)
        {
            this._visible = should_room_be_visible;

            foreach(MeshRenderer mesh in this.meshRenderers)
            {
                if (mesh == null)
                {
                    // Bad reference. Shouldn't happen!
                    continue;
                }
                mesh.enabled = this._visible;
            }

            foreach (Light light in this.lights)
            {
                if (light == null)
                {
                    // Bad reference. Shouldn't happen!
                    continue;
                }
                light.enabled = this._visible;
            }

            // Destroyed cullables are pruned in place, and the index steps back so the entry that
            // shifts down is not skipped.
            for (int i = 0; i < this.cullables.Count; i++)
            {
                BaseCullable cullable = this.cullables[i];
                if (cullable == null)
                {
                    this.cullables.RemoveAt(i);
                    i--;
                    continue;
                }

                cullable.UpdateCull();
            }
        }
    }

    public bool GetVisibility()
    {
        return this._visible;
    }

    public WallTextureDefinition GetRoomWallSet()
    {
        if (this.wallTextureSet == null)
        {
            // Picked once from the level type's sets with the dungeon's random source and then
            // reused, so every wall in the room shares one set. A null pick is stored as null, so
            // the next call tries again.
            this.wallTextureSet = Util.GetRandom(Globals.GetInstance().GetDungeon().GetLevelType().GetWallTextureSets(), Globals.GetInstance().GetDungeonRandom());
            if (this.wallTextureSet == null)
            {
                return null;
            }
        }
        return this.wallTextureSet;
    }

    public float GetDifficultyBonus()
    {
        float total_bonus = this.difficultyBonus;
        if (Globals.GetInstance().GetPlayer() != null)
        {
            // Adds the player's DIFFICULTY_BONUS attribute value to the room's own bonus, but only
            // when a player exists.
            int difficulty_bonus_attribute_index = CharacterAttributeManager.GetInstance().GetAttributeIndex("DIFFICULTY_BONUS");
            total_bonus += Globals.GetInstance().GetPlayer().GetSymbolValue(difficulty_bonus_attribute_index, Globals.GetInstance().GetPlayer().GetContextTagQuery(), ParamEvalMode.Normal, null);
        }
        return total_bonus;
    }
}

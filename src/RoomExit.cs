/*
 * A connection point on a room. GetExitPosition lies one grid unit ahead along the exit's forward
 * axis. GetValidKeys parses validKeys into a cached lowercase list, and CanConnect uses those
 * lists to decide whether two exits can pair up.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

[SelectionBase]
public class RoomExit : MonoBehaviour
{
    // Edit-time json data parameter parsing isn't possible, so we NonSerialize
    // the cache so it doesn't get serialized.
    [System.NonSerialized]
    protected List<string> _cachedKeys;

    [HideInInspector]
    public Room room;

    public bool mainPath = true;

    [FormerlySerializedAs("doorChance")]
    public float roomCombineChance = 0.25f;

    public string validKeys = string.Empty;

    public RoomExit destination;
    public bool isInteriorExit;
    public bool notARoomEntrance;
    public bool overrideRoomEntrance;
    public bool processed;
    public GameObject deadEndWall;
    public GameObject doorDecoration;
    public Door door;

    public void OnDrawGizmos()
    {
        Gizmos.DrawLine(this.transform.position, this.GetExitPosition());
    }

    public Vector3 GetExitPosition()
    {
        return this.transform.position + (this.transform.forward * Dungeon.gridUnit);
    }

    public List<string> GetValidKeys()
    {
        // Parsed once: the entries are trimmed and lowercased, and empty entries are dropped.
        // Edits to validKeys after the first call are not seen.
        if(this._cachedKeys == null)
        {
            this._cachedKeys = new List<string>();
            string[] keys = this.validKeys.Split(',');
            foreach (string key in keys)
            {
                string trimmed_key_id = key.Trim().ToLower();
                if (trimmed_key_id != string.Empty)
                {
                    this._cachedKeys.Add(trimmed_key_id);
                }
            }
        }
        return this._cachedKeys;
    }

    public bool CanConnect(RoomExit other_exit)
    {
        if (other_exit == null)
        {
            return false;
        }

        // Two exits with no keys connect, an exit with keys never connects to one without, and
        // otherwise they connect when they share any key. Example: "Red, blue" and "BLUE" connect
        // through "blue".
        if (other_exit.GetValidKeys().Count == 0 && this.GetValidKeys().Count == 0)
        {
            return true;
        }

        if (other_exit.GetValidKeys().Count == 0 || this.GetValidKeys().Count == 0)
        {
            return false;
        }

        foreach (string key in this.GetValidKeys())
        {
            if (other_exit.GetValidKeys().Contains(key))
            {
                return true;
            }
        }

        return false;
    }
}

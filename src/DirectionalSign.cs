/*
 * Fills a sign's text with named rooms reachable from the room the sign is in, each prefixed by an
 * arrow for the direction of the exit that leads there. When the dungeon initializes the level,
 * UpdateSign runs one RoomProbe from every exit of the sign's room. The probe walks the room graph
 * depth first, keeps a small set of named destinations chosen by roomNameWeight and depth, and
 * records the exit and depth of each one's shortest route. UpdateSign then sorts those rooms by
 * the direction GetDirection gives their exit, drops repeated names and writes one line per room.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DirectionalSign : MonoBehaviour
{
    public enum Direction
    {
        None = -1,
        Forward = 0,
        Left,
        Right,
        Back,
        Up,
        Down,
    }

    /// <summary>
    /// destinations, roomLookup and depthLookup persist across every exit's traversal, so rooms
    /// found through different exits compete for the same slots. _traversedRooms, _reachedDepths
    /// and _source are reset for each exit.
    /// </summary>
    protected class RoomProbe
    {
        protected HashSet<Room> _traversedRooms;
        protected RoomExit _source;
        private Dictionary<Room, int> _reachedDepths;

        public Dictionary<Room, RoomExit> roomLookup;
        public Dictionary<Room, int> depthLookup;
        public List<Room> destinations;
        
        /// <summary>
        /// This holds the smallest roomNameWeight among the current destinations. AddDestination
        /// recomputes it, and each new traversal resets it to -1.
        /// </summary>
        protected float _lowestWeight;

        public RoomProbe()
        {
            roomLookup = new Dictionary<Room, RoomExit>();
            depthLookup = new Dictionary<Room, int>();
            destinations = new List<Room>();
        }

        public void BeginTraversal(RoomExit exit)
        {
            _lowestWeight = -1.0f;
            _source = exit;
            _traversedRooms = new HashSet<Room>();
            _reachedDepths = new Dictionary<Room, int>();
            // The sign's own room is marked traversed so the walk never passes back through it.
            // The exit's destination room starts at depth 0.
            _traversedRooms.Add(exit.room);

            if (exit.destination != null)
            {
                TraverseRoom(exit.destination.room, 0);
            }
        }

        /// <summary>
        /// A room already listed keeps its place. Its exit and depth are replaced only by a
        /// strictly shallower route, so on a tie the first exit found wins.
        /// </summary>
        public void AddDestination(Room room, int depth)
        {
            if(room == null)
            {
                return;
            }

            if (!destinations.Contains(room))
            {
                destinations.Add(room);
            }

            if (!depthLookup.ContainsKey(room) || depth < depthLookup[room])
            {
                roomLookup[room] = _source;
                depthLookup[room] = depth;
            }

            // Starting from the new room's weight, the loop lowers the value to the lightest
            // destination in the list.
            _lowestWeight = room.roomNameWeight;

            foreach (Room candidate in destinations)
            {
                if (candidate.roomNameWeight < _lowestWeight)
                {
                    _lowestWeight = candidate.roomNameWeight;
                }
            }
        }

        /// <summary>
        /// A room is searched again only when a shorter route reaches it, so each keeps its least depth.
        /// </summary>
        public void TraverseRoom(Room room, int depth)
        {
            if(room == null)
            {
                return;
            }

            if (_traversedRooms.Contains(room))
            {
                return;
            }

            int reached_depth;
            // A room reached at depth 3 and later at depth 1 is walked again, so its neighbours
            // are also revisited with smaller depths.
            if (_reachedDepths.TryGetValue(room, out reached_depth) && reached_depth <= depth)
            {
                return;
            }

            _reachedDepths[room] = depth;

            // Check to see if we should add this room as a destination
            if(!String.IsNullOrEmpty(room.roomName))
            {
                // Only use this room if it's close enough
                if (room.roomNameWeight >= 1.0f || depth <= Mathf.CeilToInt(10.0f*room.roomNameWeight))
                {
                    // Always add this room if we don't have enough destinations
                    if (destinations.Count < 3 || destinations.Contains(room))
                    {
                        AddDestination(room, depth);
                    }
                    else
                    {
                        // See if this room is as of higher weight than the lowest weighted room
                        if(room.roomNameWeight >= _lowestWeight)
                        {
                            // Find the first instance of a room that has a lower weight, or an equal 
                            // weight and a lower or equal depth to this room to replace
                            Room destination_to_replace = null;
                            foreach (Room destination in destinations)
                            {
                                if(destination.roomNameWeight < room.roomNameWeight)
                                {
                                    destination_to_replace = destination;
                                    break;
                                }
                                else if(destination.roomNameWeight == room.roomNameWeight && depth <= depthLookup[destination])
                                {
                                    destination_to_replace = destination;
                                    break;
                                }
                            }

                            // Replace the found valie and add this room as a destination
                            if(destination_to_replace != null)
                            {
                                if (destinations.Contains(destination_to_replace))
                                {
                                    destinations.Remove(destination_to_replace);
                                    depthLookup.Remove(destination_to_replace);
                                    roomLookup.Remove(destination_to_replace);
                                }

                                AddDestination(room, depth);

                                // After a replacement, the list is kept in order of increasing
                                // depth.
                                destinations.Sort(delegate(Room a, Room b)
                                {
                                    return depthLookup[a].CompareTo(depthLookup[b]);
                                });
                            }
                        }
                    }
                }
            }

            // Traverse to the next room
            foreach (RoomExit exit in room.exits)
            {
                if (exit.destination != null)
                {
                    TraverseRoom(exit.destination.room, depth + 1);
                }
            }
        }
    }

    protected Dungeon _dungeon;

    public Text signDisplay;
    public GameObject reference;
    public List<Direction> validDirections;

    public float minimumDotValue = 0.5f;

    public void Awake()
    {
        _dungeon = Globals.GetInstance().GetDungeon();
        // UpdateSign runs when the dungeon initializes a level, and OnDestroy removes it again.
        _dungeon.AddLevelInitializeCallback(UpdateSign);
    }

    public void OnDestroy()
    {
        if (_dungeon != null)
        {
            _dungeon.onLevelInitialize -= UpdateSign;
        }
    }

    public void UpdateSign()
    {
        Room parent_room = GetComponentInParent<Room>();
        if (parent_room == null)
        {
            return;
        }

        // One probe serves every exit, so a room reachable from two exits is shown only once,
        // under the exit of its shallowest route.
        RoomProbe room_probe = new RoomProbe();
        
        string value = string.Empty;

        foreach (RoomExit exit in parent_room.exits)
        {
            room_probe.BeginTraversal(exit);
        }

        if (room_probe.destinations.Count == 0)
        {
            // "ERROR" is shown when no named room qualified through any exit.
            value = "ERROR";
        }
        else
        {
            // Sort the destinations by direction
            room_probe.destinations.Sort(delegate (Room a, Room b) {
                // Sorting uses the enum's integer values, so None (-1) comes first, then Forward,
                // Left, Right, Back, Up and Down.
                return GetDirection(room_probe.roomLookup[a].GetExitPosition()).CompareTo(GetDirection(room_probe.roomLookup[b].GetExitPosition()));
            });

            Direction last_direction = Direction.None;
            string last_name = string.Empty;
            // Build out name/direction pairs for each destination
            foreach (Room destination in room_probe.destinations)
            {
                RoomExit exit = room_probe.roomLookup[destination];
                Direction current_direction = GetDirection(exit.GetExitPosition());
                // Only consecutive repeats of a name within the same direction are dropped; the
                // name is reset whenever the direction changes.
                if (last_direction != current_direction)
                {
                    last_name = string.Empty;
                    last_direction = current_direction;
                }

                if (last_name == destination.roomName)
                {
                    continue;
                }

                last_name = destination.roomName;

                // Rooms whose exit matches no valid direction are left off the sign. Their name
                // still counts as last_name for the repeat check.
                if(current_direction == Direction.None)
                {
                    continue;
                }
                else if (current_direction == Direction.Forward)
                {
                    // Up shares Forward's arrow and Down shares Back's; Right is the remaining
                    // case at the end.
                    value += '▲';
                }
                else if (current_direction == Direction.Back)
                {
                    value += '▼';
                }
                else if (current_direction == Direction.Left)
                {
                    value += '◄';
                }
                else if (current_direction == Direction.Up)
                {
                    value += '▲';
                }
                else if (current_direction == Direction.Down)
                {
                    value += '▼';
                }
                else
                {
                    value += '►';
                }

                value += " " + destination.roomName + "\n";
            }
        }


        

        // Trim removes the trailing newline added after the last room.
        signDisplay.text = value.Trim();
    }

    /// <summary>
    /// Returns the valid direction best aligned with the target. Up and Down test the full
    /// direction. The four horizontal directions test it flattened onto world y = 0. A candidate
    /// wins when its dot product is at least the best so far, which starts at minimumDotValue.
    /// Later checks win exact ties. A target straight ahead of the reference gives a forward dot of
    /// 1, so the result is Forward. If no check reaches minimumDotValue, the result is None. A
    /// target directly above flattens to a zero vector, so every horizontal dot is 0.
    /// </summary>
    protected Direction GetDirection(Vector3 position)
    {
        if(reference == null)
        {
            // Without a reference, the sign's own transform defines forward, right and up.
            reference = gameObject;
        }

        Vector3 dir = position - reference.transform.position;
        Vector3 flat_dir = dir;
        dir.Normalize();
        flat_dir.y = 0.0f;
        flat_dir.Normalize();

        Direction closest_direction = Direction.None;
        float best_dot = minimumDotValue;
        if (validDirections.Contains(Direction.Up) && Vector3.Dot(reference.transform.up, dir) >= best_dot)
        {
            best_dot = Vector3.Dot(reference.transform.up, dir);
            closest_direction = Direction.Up;
        }

        if (validDirections.Contains(Direction.Down) && Vector3.Dot(-reference.transform.up, dir) >= best_dot)
        {
            best_dot = Vector3.Dot(-reference.transform.up, dir);
            closest_direction = Direction.Down;
        }

        if (validDirections.Contains(Direction.Forward) && Vector3.Dot(reference.transform.forward, flat_dir) >= best_dot)
        {
            best_dot = Vector3.Dot(reference.transform.forward, flat_dir);
            closest_direction = Direction.Forward;
        }

        if (validDirections.Contains(Direction.Back) && Vector3.Dot(-reference.transform.forward, flat_dir) >= best_dot)
        {
            best_dot = Vector3.Dot(-reference.transform.forward, flat_dir);
            closest_direction = Direction.Back;
        }

        if (validDirections.Contains(Direction.Right) && Vector3.Dot(reference.transform.right, flat_dir) >= best_dot)
        {
            best_dot = Vector3.Dot(reference.transform.right, flat_dir);
            closest_direction = Direction.Right;
        }

        if (validDirections.Contains(Direction.Left) && Vector3.Dot(-reference.transform.right, flat_dir) >= best_dot)
        {
            best_dot = Vector3.Dot(-reference.transform.right, flat_dir);
            closest_direction = Direction.Left;
        }

        return closest_direction;
    }
}

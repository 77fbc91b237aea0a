/*
 * Builds an outdoor dungeon layout as a coroutine. A quest step marked as a floor replacement,
 * with matching tags, lays its rooms in a chain. Otherwise the level's entrance room is placed,
 * then a road grows across "road" exits, and then extra side rooms are added. Finally processed
 * flags are reset and the entrance and entry room are processed, and ProcessExit raises difficulty
 * on rooms off the main path.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OutdoorDungeon : Dungeon
{	
	public Vector2 xBounds;
	
	public Vector2 yBounds;
	
	public override bool SpotOccupied(Vector3 position)
	{
		Vector3 grid_position = GetGridPosition(position);
		
		// Grid cells outside the bounds count as occupied; yBounds limits the z axis.
		if (grid_position.x < xBounds.x || grid_position.x > xBounds.y
			|| grid_position.z < yBounds.x || grid_position.z > yBounds.y)
			return true;
		
		return base.SpotOccupied(position);
	}
	
	public override IEnumerator GenerateLayout()
	{
		Globals.GetInstance().GetDungeonRandom().Reseed();
		
		List<Room> floor_rooms = new List<Room>();
		Room entry_room = null;
		
		//Override the layout if a quest replaces this floor.
		foreach (Quest q in QuestManager.GetInstance().GetInProgressQuests())
		{
			if (QuestManager.GetInstance().GetQuestState(q).GetCurrentStep().isFloorReplacement)
			{
				bool tags_match = true;
				// Every trimmed, lowercased tag of the quest step must appear in the level's
				// dungeon tags, and the first matching quest wins.
				foreach (string tag in QuestManager.GetInstance().GetQuestState(q).GetCurrentStep().floorReplacementTags.Split(','))
				{
					if (!GetLevelType().GetDungeonTags().Contains(tag.Trim().ToLower()))
					{
						tags_match = false;
						break;
					}
				}
				
				if (tags_match)
				{
					floor_rooms.AddRange(QuestManager.GetInstance().GetQuestState(q).GetCurrentStep().questRooms);
					break;
				}
			}
		}
		
		//Quest floor is next.
		if (floor_rooms.Count > 0)
		{
			RoomExit prev_exit = null;
			List<Room> required_rooms = new List<Room>();
			// Each quest room hangs off the previous room's first free exit that is not the
			// entrance. The chain stops when a room cannot be placed or has no such exit.
			foreach (Room r in floor_rooms)
			{
				required_rooms.Clear();
				required_rooms.Add(r);
				Room placed_room = PlaceRoom(prev_exit, required_rooms, true);
				
				if (placed_room == null)
				{
					break;
				}
				
				placed_room.isMainPath = true;
				
				if (entry_room == null)
				{
					entry_room = placed_room;
				}
				
				if (_entrance == null)
				{
					foreach (RoomExit exit in placed_room.GetComponentsInChildren<RoomExit>(true))
					{
						if(exit.overrideRoomEntrance)
						{
							_entrance = exit;
							break;
						}
					}
				}
				
				prev_exit = null;
				foreach (RoomExit exit in placed_room.GetComponentsInChildren<RoomExit>(true))
				{
					if (_entrance == null)
					{
						_entrance = exit;
					}
					
					if (exit.destination != null)
						continue;
					
					if (exit != _entrance)
					{
						prev_exit = exit;
						break;
					}
				}
				
				if (prev_exit == null)
				{
					break;
				}
			}
			
			_disableHunter = true;
		}
		else
		{
			FloorType type = GetLevelType().GetFloorType(GetDungeonLevel());
			if (type == null)
			{
				yield break;
			}
			
			_layoutComplexity = GetLevelType().GetFloorComplexity();
			
			Debug.Log("Dungeon layout seed is: " + Globals.GetInstance().GetDungeonRandom().seed);
			
			Room room_override = null;
			
			room_override = GetLevelType().GetEntranceRoom();
			if (room_override != null)
			{
				List<Room> room_pool = new List<Room>();
				room_pool.Add(room_override);
				
				// For infinite coolers, a seed is captured between two reseeds, and it is restored
				// two frames after the entrance room is placed.
				int old_seed = 0;
				if (Globals.GetInstance().IsInfiniteCooler())
				{
					Globals.GetInstance().GetDungeonRandom().Reseed();
					old_seed = Globals.GetInstance().GetDungeonRandom().seed;
					Globals.GetInstance().GetDungeonRandom().Reseed();
				}
				
				entry_room = PlaceRoom(null, room_pool, true);
				
				if (Globals.GetInstance().IsInfiniteCooler())
				{
					yield return 0;
					yield return 0;
					Globals.GetInstance().GetDungeonRandom().SetSeed(old_seed);
				}
			}
			else
			{
				entry_room = PlaceRoom(null, "!dead_end,!entrance,!exit,!stair,!cap", false);
			}
			
			SpawnPoint[] spawn_points = FindObjectsOfType<SpawnPoint>();
			room_override = null;
			if (spawn_points.Length == 0)
			{
				// Scans open exits circularly from a random start for a main-path exit. Example:
				// with 5 exits and a start of 3, the order is 3, 4, 0, 1, 2.
				int first = Globals.GetInstance().GetDungeonRandom().Range(0, _openExits.Count);
				for (int i = 0 ; i < _openExits.Count ; i++)
				{
					if (_openExits[first].mainPath)
					{
						_entrance = _openExits[first];
						break;
					}
					first = (first + 1) % _openExits.Count;
				}
				
				if (_entrance == null)
				{
					Debug.LogError("No entrance.");
				}
				ConnectExits(_entrance, null);
				MarkEntrance(_entrance);
				
				_openExits.Remove(_entrance);
			}
			
			entry_room.isMainPath = true;
			
			if (!GetLevelType().GetFloorType(GetDungeonLevel()).GetEntranceRoomOnly())
			{
				Debug.Log("Generating road.");
				List<RoomExit> room_exits = new List<RoomExit>(entry_room.GetComponentsInChildren<RoomExit>(true));
				if (room_exits.Count == 0)
				{
					Debug.LogError("No exit from the first room...");
				}
				else
				{
					_roomCount = 0;
					while(room_exits.Count > 0)
					{
						yield return StartCoroutine(YieldOnLongExecution());
						
						// Each visited exit is removed, and new road exits from placed rooms are
						// appended. The growing count lets one pass reach them, and the while loop
						// repeats until none remain.
						for (int i = 0 ; i < room_exits.Count ; i++)
						{
							RoomExit exit = room_exits[i];
							room_exits.RemoveAt(i);
							i--;
							
							if (exit.validKeys != "road")
							{
								continue;
							}
							
							Room placed_room = PlaceRoom(exit, string.Empty, true);
							if (placed_room != null)
							{
								foreach (RoomExit new_exit in placed_room.GetComponentsInChildren<RoomExit>(true))
								{
									if (new_exit.destination != null)
										continue;
									
									if (new_exit.validKeys != "road")
									{
										continue;
									}
									
									room_exits.Add(new_exit);
								}
							}
						}
					}
				}
				
				room_override = null;
				
				Debug.Log("Creating extra rooms.");
				// Makes _layoutComplexity times 15 attempts; for example, complexity 2 gives 30.
				// _roomCount counts only the placements that succeed.
				for (int i = 0 ; i < _layoutComplexity * 15 ; i++)
				{
					yield return StartCoroutine(YieldOnLongExecution());
				
					RoomExit source_exit = Globals.GetInstance().GetDungeonRandom().GetRandom(_openExits);
					if (_openExits.Count == 0)
					{
						break;
					}
					
					List<string> required_tags = new List<string>();
					required_tags.Add("!dead_end");
					required_tags.Add("!entrance");
					required_tags.Add("!exit");
					required_tags.Add("!road");
					Room placed_room = PlaceRoom(source_exit, required_tags, false);
					
					if (placed_room != null)
					{
						_roomCount++;
					}
				}
			}
		}
		
		// Flags are cleared so the processing below visits every room afresh.
		for (int i = 0 ; i < _rooms.Count ; i++)
		{
			_rooms[i].processed = false;
		}
		
		if (_entrance != null){
			ProcessExit(_entrance);
		}
		ProcessRoom(entry_room);
	}
	
	public override Door ProcessExit(RoomExit source_exit)
	{
		RoomExit dest_exit = source_exit.destination;
		source_exit.processed = true;
		if (dest_exit != null)
		{
			dest_exit.processed = true;
			//Determine which room is the "deeper" room.
			
			if (!source_exit.room.isMainPath || !dest_exit.room.isMainPath)
			{
				// The destination room counts as deeper unless its depth is strictly less than the
				// source room's. No Door is created here.
				Room inner = dest_exit.room;
				if (dest_exit.room.depth < source_exit.room.depth)
				{
					inner = source_exit.room;
				}
				
				inner.difficultyBonus += Globals.GetInstance().offPathDifficultyBonus;
			}
			
			return null;
		}
		
		return null;
	}
}

/*
 * Spawns one random obstacle at this hint when Spawn is called. The level's object pool is
 * filtered by requiredTags, and inside a Room also by the room's tags and, unless the run is an
 * infinite cooler, by global flags. A weighted pick from the dungeon random is then placed and
 * settled onto a surface below something overhead. occupied becomes true only when a spawned
 * object is kept.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObstacleSpawnHint : MonoBehaviour
{
	public bool guaranteed = false;
	
	/// <summary>
	/// Runtime only, so it is never saved with the scene or prefab.
	/// </summary>
	[System.NonSerialized]
	public bool occupied = false;
	
	public string requiredTags = string.Empty;
	
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(transform.position, 0.5f);
		Gizmos.DrawLine(transform.position, transform.position + transform.forward * 1.75f);
	}

	public void Spawn()
	{
		var level_type = Globals.GetInstance().GetDungeon().GetLevelType();
		List<SpawnableItem> pool = Util.FilterTaggedList(level_type.GetRandomObjectPool(), requiredTags);
		
		var room = GetComponentInParent<Room>();
		if (room != null)
		{
			// An item is dropped when any of its comma-separated room tags is missing from the
			// room, or any required flag is missing globally. The i-- after RemoveAt keeps the
			// next item from being skipped.
			for (int i = 0 ; i < pool.Count ; i++)
			{
				var pickup = pool[i];
				bool removed = false;
				
				if (pickup.requiredRoomTags != string.Empty)
				{
					var pickup_tags = pickup.requiredRoomTags.Split(',');
					foreach (var tag in pickup_tags)
					{
						if (!room.HasTag(tag))
						{
							pool.RemoveAt(i);
							i--;
							removed = true;
							break;
						}
					}
				}
				
				if (!removed && !Globals.GetInstance().IsInfiniteCooler())
				{
					var pickup_flags = pickup.requiredFlags.Split(',');
					foreach (var flag in pickup_flags)
					{
						if (!Globals.GetInstance().HasKey(flag))
						{
							pool.RemoveAt(i);
							i--;
							break;
						}
					}
				}
			}
		}
		
		if (pool.Count == 0)
		{
			return;
		}
		
		WeightedTable<SpawnableItem> item_table = new WeightedTable<SpawnableItem>();
		foreach (SpawnableItem item in pool)
		{
			item_table.AddItem(item);
		}
		
		pool.Clear();
		
		GameObject prefab = item_table.GetRandom(Globals.GetInstance().GetDungeonRandom()).gameObject;
		
		if(prefab != null)
		{
			var new_object = GameObject.Instantiate(prefab) as GameObject;
			new_object.transform.position = transform.position;
			new_object.transform.parent = transform.parent;
			var position = new_object.transform.position;
			new_object.transform.position = position;
			
			new_object.transform.rotation = transform.rotation;
			
			RaycastHit hit;
			float max_height = 20;
			
			float adjust = max_height;
			// The object first travels up to 20 units until it hits something, then comes down by
			// 20 minus that rise. Objects with a Rigidbody sweep their own collider shape; others
			// raycast from the pivot against orbitLayerMask. The .001 margin stops short of
			// contact, and an object with no hit on the way down is destroyed.
			if (prefab.GetComponent<Rigidbody>() != null)
			{
				if (new_object.GetComponent<Rigidbody>().SweepTest(Vector3.up, out hit, adjust))
				{
					adjust = hit.distance - .001f;
				}
				
				position = position + Vector3.up * adjust;
				new_object.transform.position = position;
				
				if (new_object.GetComponent<Rigidbody>().SweepTest(Vector3.down, out hit, max_height - adjust))
				{
					position = position + Vector3.down * (hit.distance - .001f);
					new_object.transform.position = position;
					new_object.GetComponent<Rigidbody>().Sleep();
				}
				else
				{
					new_object.SetActive(false);
					Destroy(new_object);
					return;
				}
			}
			else
			{
				if (Physics.Raycast(position, Vector3.up, out hit, adjust, Globals.GetInstance().orbitLayerMask))
				{
					adjust = hit.distance - .001f;
				}
				
				position = position + Vector3.up * adjust;
				
				if (Physics.Raycast(position, Vector3.down, out hit, max_height - adjust, Globals.GetInstance().orbitLayerMask))
				{
					position = position + Vector3.down * (hit.distance - .001f);
					new_object.transform.position = position;
				}
				else
				{
					new_object.SetActive(false);
					Destroy(new_object);
					return;
				}
			}
			
			new_object.SendMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			new_object.AddComponent<DeactivateUntilRoomActivation>();
			occupied = true;
		}
	}
}

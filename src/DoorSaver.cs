/*
 * Saves whether the child Door is open and restores that state. On load, a door saved as open is
 * opened without animation, and a door saved as closed is left as it is.
 */
using UnityEngine;

public class DoorSaver : Saveable
{
	protected Door _door;

	public override void Start()
	{
		_door = GetComponentInChildren<Door>();
		base.Start();
	}

	public override SaveableData CreateSaveableData()
	{
		return new DoorSaveData();
	}

	
	public class DoorSaveData : SaveableData
	{
		public bool open = true;

		public override void SerializeData(Saveable saveable)
		{
			base.SerializeData(saveable);
			DoorSaver door_saver = saveable as DoorSaver;

			// Saved as closed when no Door child was found in Start.
			open = false;
			if (door_saver._door != null)
			{
				open = door_saver._door.opened;
			}
		}

		public override void DeserializeData(Saveable saveable)
		{
			base.DeserializeData(saveable);

			if (!(saveable is DoorSaver))
			{
				return;
			}
			DoorSaver door_saver = saveable as DoorSaver;

			if (door_saver._door != null)
			{
				if (open)
				{
					door_saver._door.Open(false);
				}
			}
		}
	}
}

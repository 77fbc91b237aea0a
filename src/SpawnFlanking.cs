using UnityEngine;

public class SpawnFlanking : MonoBehaviour
{
	public float minDistance = 3;
	public float maxDistance = 6;
	
	public void OnSpawned()
	{
		Quaternion end_rotation = transform.rotation;
		// rotate the object left or right
		transform.Rotate(0, 90*(Globals.GetInstance().GetDungeonRandom().Range(0, 2)*2-1), 0);
		
		// flanking only works with rigidbodies for now
		if (GetComponent<Rigidbody>() != null)
		{
			float end_distance = this.maxDistance;
			RaycastHit hit_info;
			
			// find a position to check against
			if (GetComponent<Rigidbody>().SweepTest(-transform.forward, out hit_info, end_distance))
			{
				// too close, bail and just spawn at current location
				if (hit_info.distance < this.minDistance)
				{
					// When blocked closer than minDistance, the turn is undone and the object
					// stays where it was.
					transform.rotation = end_rotation;
					return;
				}
				else
				{
					transform.Translate(-transform.forward*hit_info.distance, Space.World);
				}
			}
			
			// just shift over
			else
			{
				transform.Translate(-transform.forward*end_distance, Space.World);
			}
		}
	}
}

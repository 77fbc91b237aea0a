using UnityEngine;

/// <summary>
/// One stop of an NPC's day, a child of NPCSchedule: from timeOfDay (seconds into the day) the NPC
/// walks here at moveSpeed, faces the node's rotation and does what the node asks on arrival.
/// </summary>
public class NPC_MoveNode : MonoBehaviour
{
	public float timeOfDay;
	public float moveSpeed = 1.5f;
	public bool crouched;
	public bool hideOnArrival;
	/// <summary>
	/// The NPC stays where it is and only does the arrival actions.
	/// </summary>
	public bool ignorePosition;
	public CharacterInteractPoint interactPoint;
	public AnimationClip scriptedAnimation;

	/// <summary>
	/// Where the NPC paths to; the same point its arrival is checked against.
	/// </summary>
	public Vector3 GetPosition()
	{
		return transform.position;
	}
}

/*
 * At Start, moves the object in local space by a random offset, each axis drawn separately from
 * the dungeon random source.
 */
using UnityEngine;

public class RandomizePosition : MonoBehaviour
{
	public Vector3 minOffset = Vector3.zero;
	public Vector3 maxOffset = Vector3.zero;
	
	public void Start()
	{
		transform.Translate(new Vector3(Globals.GetInstance().GetDungeonRandom().Range(minOffset.x, maxOffset.x), Globals.GetInstance().GetDungeonRandom().Range(minOffset.y, maxOffset.y), Globals.GetInstance().GetDungeonRandom().Range(minOffset.z, maxOffset.z)), Space.Self);
	}
}

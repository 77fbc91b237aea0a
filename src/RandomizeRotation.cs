/*
 * At Start, rotates the object by random per-axis angles from the dungeon random source, but only
 * when a dungeon exists and its level type is procedurally generated.
 */
using UnityEngine;

public class RandomizeRotation : MonoBehaviour
{
	public Vector3 minRotation;
	public Vector3 maxRotation;
	
	public void Start()
	{
		if (Globals.GetInstance().GetDungeon() == null) return;
		
		if (Globals.GetInstance().GetDungeon().GetLevelType().IsProcedurallyGenerated())
			transform.Rotate(new Vector3(Globals.GetInstance().GetDungeonRandom().Range(minRotation.x, maxRotation.x), Globals.GetInstance().GetDungeonRandom().Range(minRotation.y, maxRotation.y), Globals.GetInstance().GetDungeonRandom().Range(minRotation.z, maxRotation.z)));
	}
}

/*
 * At Start, sets a uniform local scale drawn from the dungeon random source between minScale and
 * maxScale.
 */
using UnityEngine;

public class RandomizeScale : MonoBehaviour
{
	public float minScale = 1.0f;
	public float maxScale = 1.0f;
	
	public void Start()
	{
		transform.localScale = Globals.GetInstance().GetDungeonRandom().Range(minScale, maxScale) * Vector3.one;
	}
}

/*
 * On Awake, logs an error and assigns the renderer a random shared material from the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class RandomizeTexture : MonoBehaviour
{
	public List<Material> materials;
	
	public void Awake()
	{
		Debug.LogError("Make sure this is not seeded.");
		GetComponent<Renderer>().sharedMaterial = Util.GetRandom(materials);
	}
}

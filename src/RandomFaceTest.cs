/*
 * Sets this renderer's texture to a face generated for the assigned faction.
 */
using UnityEngine;

public class RandomFaceTest : MonoBehaviour
{
	public Faction faction;

	void Start()
	{
		GetComponent<Renderer>().material.mainTexture = FaceGenerator.GetInstance().GetTexture( faction );
	}
}

/*
 * Each frame, Return spawns prefab at the world origin and R switches the assigned model to
 * ragdoll.
 */
using UnityEngine;

public class Restarter : MonoBehaviour
{
	public GameObject prefab;
	public CharacterModel model;
	
	private void Start()
	{
	}
	
	// Update is called once per frame
	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return))
		{
			GameObject newObject = (GameObject)Instantiate(prefab);
			newObject.transform.position = Vector3.zero;
		}
		
		if (Input.GetKeyDown(KeyCode.F2))
		{
		}
		
		if (Input.GetKeyDown(KeyCode.R))
		{
			model.Ragdoll();
		}
	}
}

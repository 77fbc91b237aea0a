/*
 * A component whose Start and Update do nothing.
 */
using UnityEngine;

public class ItemChest : MonoBehaviour
{
	void Start()
	{
	}
	
	void Update()
	{
	}
}

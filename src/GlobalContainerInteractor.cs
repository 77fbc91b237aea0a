/*
 * On Start, binds the inherited container to Globals' globalContainer.
 */
using UnityEngine;

public class GlobalContainerInteractor : LootInteractor 
{
	private void Start() 
	{
		container = Globals.GetInstance().globalContainer;
	}
}

using System;
using UnityEngine;

// Toggle an object on when our host character is killed, or 
// optionally the 'state' variable can be changed to disable it instead.
public class ToggleGameObjectOnKill : OnKill
{
	// Object to enable on kill.
	public GameObject target;
	public bool state = true;
		
	public override void OnKilled()
	{
		// Sets the target's active state to the state field, so setting state to false hides the
		// object instead.
		target.gameObject.SetActive(state);
	}
}

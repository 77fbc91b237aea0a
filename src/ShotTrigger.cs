using UnityEngine;

/// <summary>
/// Passes a shot on this object along to a target object by sending it a named message. The hit
/// details are not passed on, and a target without a matching receiver is not an error.
/// </summary>
public class ShotTrigger : MonoBehaviour
{
	public GameObject target;
	public string message;
	
	public void OnShot(WeaponHit hit)
	{
		target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
	}
}

/*
 * On start, registers this object as the global listener target.
 */
using UnityEngine;

public class AttachAudioListener : MonoBehaviour
{
	public void Start()
	{
		Globals.GetInstance().listenerTarget = gameObject;
	}
}

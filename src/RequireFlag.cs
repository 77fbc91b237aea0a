/*
 * Shows the object only while requiredFlag, or any entry of alternateFlags, is held as a key: on
 * Globals when globalFlag is set, on the player otherwise. Start subscribes UpdateStatus to that
 * owner's onKeysChanged and runs it once; OnDestroy unsubscribes from the same owner.
 */
using System.Collections.Generic;
using UnityEngine;

public class RequireFlag : MonoBehaviour
{
	public string requiredFlag = string.Empty;
	public List<string> alternateFlags;
	public bool globalFlag = false;
	
	protected Globals _globals;
	protected Player _player;
	
	private void Start()
	{
		_globals = Globals.GetInstance();
		_player = Globals.GetInstance().GetPlayer();
		if (globalFlag)
		{
			if (_globals != null)
				_globals.onKeysChanged += UpdateStatus;
		}
		else
			_player.onKeysChanged += UpdateStatus;
		UpdateStatus();
	}
	
	public void OnDestroy()
	{
		if (globalFlag)
		{
			if (_globals != null)
				_globals.onKeysChanged -= UpdateStatus;
		}
		else if (_player != null)
			_player.onKeysChanged -= UpdateStatus;
	}
	
	public void UpdateStatus()
	{
		if (globalFlag)
		{
			if (!_globals.HasKey(requiredFlag))
			{
				gameObject.SetActive(false);
				// Deactivated first, then reactivated if any alternate flag is held; an empty
				// alternates list leaves it inactive.
				for (int i = 0; i < alternateFlags.Count; i++)
				{
					if (_globals.HasKey(alternateFlags[i]))
						gameObject.SetActive(true);
				}
			}
			else
			{
				gameObject.SetActive(true);
			}
		}
		else if (!_player.HasKey(requiredFlag))
		{
			gameObject.SetActive(false);
			for (int i = 0; i < alternateFlags.Count; i++)
			{
				if (_player.HasKey(alternateFlags[i]))
					gameObject.SetActive(true);
			}
		}
		else
		{
			gameObject.SetActive(true);
		}
	}
}

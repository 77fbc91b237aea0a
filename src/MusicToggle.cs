/*
 * Switches between the listed music sources, keeping the selected one active. Start deactivates
 * them all and activates the current index; SetSource picks the first source of a given type.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicToggle : MonoBehaviour
{
	public List<MusicSource> musicSources;

	protected int _currentIndex;
	public MusicSource activeSource;
    public AudioClip switchChannel;

    public MusicToggle() { }

	public void Start()
	{
		for (int i = 0; i < musicSources.Count; i++)
		{
			musicSources[i].Deactivate();
		}
		UpdateSource();
	}

    public bool SetSource<T>() where T : MusicSource
    {
        // Returns false when the active source already has type T or when no source has it, and
        // true after switching.
        if (activeSource is T)
        {
            return false;
        }

        for (int i = 0; i < musicSources.Count; i++)
        {
            if (musicSources[i] is T)
            {
                _currentIndex = i;
                UpdateSource();
                return true;
            }
        }
        return false;
    }
	
	public void UpdateSource()
	{
		// The index wraps by one list length: with 3 sources, -1 becomes 2 and 3 becomes 0.
		if (_currentIndex < 0)
		{
			_currentIndex += musicSources.Count;
		}
		if (_currentIndex >= musicSources.Count)
		{
			_currentIndex -= musicSources.Count;
		}
		
		if (activeSource != null)
		{
			activeSource.Deactivate();
		}
		
		activeSource = musicSources[_currentIndex];
		
		if (activeSource != null)
		{
			activeSource.Activate();
		}
	}
}

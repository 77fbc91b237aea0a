using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds a list of songs. Its Start and Update methods are empty.
/// </summary>
public class SongList : MonoBehaviour
{
	public List<AudioClip> songs;
	
	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}
}

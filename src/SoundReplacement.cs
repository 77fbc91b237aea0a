using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A serializable pairing of one sound name with a list of replacement names.
/// </summary>
[System.Serializable]
public class SoundReplacement
{
	public string original;
	public List<string> replacements;
}

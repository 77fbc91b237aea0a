using UnityEngine;

/// <summary>
/// One recorded line: the sound, its captions, and the topic it answers in a VoiceSet (e.g.
/// "hurt" or "first_bar_entered"). Cassettes also hold their tracks as voice clips.
/// </summary>
[System.Serializable]
public class VoiceClip
{
	public string topic = string.Empty;
	public AudioClip clip;
	public string captions = string.Empty;
}

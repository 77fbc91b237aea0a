using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A voice: the lines one speaker can say, found by topic. A topic can have several clips; each
/// request picks one of them at random.
/// </summary>
public class VoiceSet : MonoBehaviour
{
	public List<VoiceClip> clips;

	protected Dictionary<string, List<VoiceClip>> _topics;

	/// <summary>
	/// Builds the topic lookup ahead of use; GetClip and HasTopic build it on first use otherwise.
	/// </summary>
	public void Precache()
	{
		_topics = new Dictionary<string, List<VoiceClip>>();
		if (clips == null)
		{
			return;
		}
		foreach (VoiceClip clip in clips)
		{
			// A clip needs a sound and a topic to be found.
			if (clip == null || clip.clip == null || string.IsNullOrEmpty(clip.topic))
			{
				continue;
			}
			if (!_topics.ContainsKey(clip.topic))
			{
				_topics[clip.topic] = new List<VoiceClip>();
			}
			_topics[clip.topic].Add(clip);
		}
	}

	public bool HasTopic(string topic)
	{
		if (_topics == null)
		{
			Precache();
		}
		return topic != null && _topics.ContainsKey(topic);
	}

	/// <summary>
	/// A random clip for the topic, or null when this voice has no line for it.
	/// </summary>
	public VoiceClip GetClip(string topic)
	{
		if (!HasTopic(topic))
		{
			return null;
		}
		return Util.GetRandom(_topics[topic]);
	}
}

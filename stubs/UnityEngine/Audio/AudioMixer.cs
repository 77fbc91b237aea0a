// Stand-in for the Unity engine (not Unity): audio mixers, groups and the audio filter components, which keep their settings.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
	}

	public class AudioMixer : Object
	{
		protected Dictionary<string, AudioMixerGroup> _groups = new Dictionary<string, AudioMixerGroup>();
		protected Dictionary<string, float> _floats = new Dictionary<string, float>();

		// The mixer's layout is not loaded, so each path names one group, made when first asked for.
		public AudioMixerGroup[] FindMatchingGroups(string subPath)
		{
			AudioMixerGroup group;
			if (!_groups.TryGetValue(subPath, out group))
			{
				group = new AudioMixerGroup();
				group.name = subPath;
				_groups[subPath] = group;
			}
			return new AudioMixerGroup[] { group };
		}

		public bool SetFloat(string name, float value)
		{
			_floats[name] = value;
			return true;
		}

		public bool GetFloat(string name, out float value)
		{
			return _floats.TryGetValue(name, out value);
		}
	}
}

namespace UnityEngine
{
	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
		public float lowpassResonanceQ = 1f;
	}

	public class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
		public float highpassResonanceQ = 1f;
	}

	public class AudioChorusFilter : Behaviour
	{
		public float dryMix = 0.5f;
		public float wetMix1 = 0.5f;
		public float wetMix2 = 0.5f;
		public float wetMix3 = 0.5f;
		public float delay = 40f;
		public float rate = 0.8f;
		public float depth = 0.03f;
	}
}

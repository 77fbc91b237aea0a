// Stand-in for the Unity engine (not Unity): animation curves (keys joined by Hermite segments).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// A key of a curve. A tangent left as NaN (not given) makes its side of the segment a straight line.
	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe()
		{
			time = 0f;
			value = 0f;
			inTangent = float.NaN;
			outTangent = float.NaN;
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		// Kept sorted by time.
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve()
		{
		}

		// Adds the key in time order and gives its index; -1 if a key already has that time.
		public int AddKey(Keyframe key)
		{
			List<Keyframe> list = new List<Keyframe>(keys);
			int index = 0;
			while (index < list.Count && list[index].time < key.time)
			{
				index++;
			}
			if (index < list.Count && list[index].time == key.time)
			{
				return -1;
			}
			list.Insert(index, key);
			keys = list.ToArray();
			return index;
		}

		// The value at a time; before the first key and after the last the end values hold.
		public float Evaluate(float time)
		{
			Keyframe[] k = keys;
			if (k == null || k.Length == 0)
			{
				return 0f;
			}
			if (time <= k[0].time)
			{
				return k[0].value;
			}
			if (time >= k[k.Length - 1].time)
			{
				return k[k.Length - 1].value;
			}
			int i = 1;
			while (k[i].time < time)
			{
				i++;
			}
			Keyframe a = k[i - 1];
			Keyframe b = k[i];
			float dt = b.time - a.time;
			if (dt <= 0f)
			{
				return b.value;
			}
			float slope = (b.value - a.value) / dt;
			float m0 = float.IsNaN(a.outTangent) ? slope : a.outTangent;
			float m1 = float.IsNaN(b.inTangent) ? slope : b.inTangent;
			// An infinite tangent holds the value until the next key, as a stepped key does in Unity.
			if (float.IsInfinity(m0) || float.IsInfinity(m1))
			{
				return a.value;
			}
			float s = (time - a.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * m0 * dt + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * m1 * dt;
		}
	}
}

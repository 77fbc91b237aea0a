// Stand-in for the Unity engine (not Unity): colour gradients (colour and alpha keys blended linearly).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
	}

	[Serializable]
	public class Gradient
	{
		// Each kept sorted by time; no keys means white, fully opaque.
		public GradientColorKey[] colorKeys = new GradientColorKey[0];
		public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			if (colorKeys != null && colorKeys.Length > 0)
			{
				float[] times = new float[colorKeys.Length];
				for (int i = 0; i < times.Length; i++)
				{
					times[i] = colorKeys[i].time;
				}
				int i0;
				int i1;
				float t = Blend(times, time, out i0, out i1);
				c = Color.Lerp(colorKeys[i0].color, colorKeys[i1].color, t);
			}
			c.a = 1f;
			if (alphaKeys != null && alphaKeys.Length > 0)
			{
				float[] times = new float[alphaKeys.Length];
				for (int i = 0; i < times.Length; i++)
				{
					times[i] = alphaKeys[i].time;
				}
				int i0;
				int i1;
				float t = Blend(times, time, out i0, out i1);
				c.a = Mathf.Lerp(alphaKeys[i0].alpha, alphaKeys[i1].alpha, t);
			}
			return c;
		}

		// The two keys around the time and how far it is between them.
		static float Blend(float[] times, float time, out int i0, out int i1)
		{
			i0 = 0;
			i1 = 0;
			if (time <= times[0])
			{
				return 0f;
			}
			int last = times.Length - 1;
			if (time >= times[last])
			{
				i0 = last;
				i1 = last;
				return 0f;
			}
			i1 = 1;
			while (times[i1] < time)
			{
				i1++;
			}
			i0 = i1 - 1;
			float dt = times[i1] - times[i0];
			return dt > 0f ? (time - times[i0]) / dt : 1f;
		}
	}
}

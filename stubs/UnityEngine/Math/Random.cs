// Stand-in for the Unity engine (not Unity): the shared seedable random number generator.
using System;

namespace UnityEngine
{
	public static class Random
	{
		// Xorshift128 state.
		static uint _x;
		static uint _y;
		static uint _z;
		static uint _w;

		static Random()
		{
			seed = Environment.TickCount;
		}

		// Setting it restarts the sequence; reading it gives the first word of the current state.
		public static int seed
		{
			get { return (int)_x; }
			set
			{
				_x = (uint)value;
				_y = _x * 1812433253u + 1u;
				_z = _y * 1812433253u + 1u;
				_w = _z * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			uint t = _x ^ (_x << 11);
			_x = _y;
			_y = _z;
			_z = _w;
			_w = _w ^ (_w >> 19) ^ t ^ (t >> 8);
			return _w;
		}

		// From 0 to 1, both included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// From min to max, both included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// From min included to max excluded (min when they are equal).
		public static int Range(int min, int max)
		{
			if (max > min)
			{
				return (int)(min + (long)(Next() % (uint)((long)max - min)));
			}
			if (max < min)
			{
				return (int)(min - (long)(Next() % (uint)((long)min - max)));
			}
			return min;
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f);
				float a = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(1f - z * z);
				return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				return onUnitSphere * Mathf.Pow(value, 1f / 3f);
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = Range(0f, 2f * Mathf.PI);
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(a), r * Mathf.Sin(a));
			}
		}
	}
}

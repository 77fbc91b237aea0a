// Stand-in for the Unity engine (not Unity): axis-aligned boxes.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.extents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
		}

		public Vector3 min
		{
			get { return center - extents; }
		}

		public Vector3 max
		{
			get { return center + extents; }
		}

		/// <summary>
		/// This is private in this stub, unlike Unity, where SetMinMax is public.
		/// </summary>
		void SetMinMax(Vector3 newMin, Vector3 newMax)
		{
			extents = (newMax - newMin) * 0.5f;
			center = newMin + extents;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 a = min;
			Vector3 b = max;
			return point.x >= a.x && point.x <= b.x && point.y >= a.y && point.y <= b.y && point.z >= a.z && point.z <= b.z;
		}

		public void Encapsulate(Vector3 point)
		{
			Vector3 a = min;
			Vector3 b = max;
			SetMinMax(new Vector3(Math.Min(a.x, point.x), Math.Min(a.y, point.y), Math.Min(a.z, point.z)), new Vector3(Math.Max(b.x, point.x), Math.Max(b.y, point.y), Math.Max(b.z, point.z)));
		}

		public void Encapsulate(Bounds bounds)
		{
			Encapsulate(bounds.min);
			Encapsulate(bounds.max);
		}

		// Grows the size by the amount on every axis (the extents by half of it).
		public void Expand(float amount)
		{
			extents += new Vector3(amount, amount, amount) * 0.5f;
		}

		public override string ToString()
		{
			return string.Format("Center: {0}, Extents: {1}", center, extents);
		}
	}
}

// Stand-in for the Unity engine (not Unity): the result of a physics query.
using System;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		Collider _collider;

		public Collider collider
		{
			get { return _collider; }
			internal set { _collider = value; }
		}
	}
}

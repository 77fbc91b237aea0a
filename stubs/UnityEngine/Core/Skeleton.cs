// Stand-in for the Unity engine (not Unity): a temporary skeleton of the core types, to be replaced.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		public string name;
	}

	public class GameObject : Object
	{
		public Transform transform;
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform;
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Transform : Component
	{
	}
}

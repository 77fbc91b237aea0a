// Stand-in for the Unity engine (not Unity): the base of engine objects, with copying, destroying and finding.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		private static int _nextInstanceID = 1;
		internal int _instanceID;
		internal string _name = "";
		internal bool _destroyed;

		public Object()
		{
			_instanceID = _nextInstanceID++;
		}

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			Object obj = other as Object;
			if (other != null && (object)obj == null)
			{
				return false;
			}
			return this == obj;
		}

		public override int GetHashCode()
		{
			return _instanceID;
		}

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			bool a_null = (object)a == null || a._destroyed;
			bool b_null = (object)b == null || b._destroyed;
			if (a_null || b_null)
			{
				return a_null && b_null;
			}
			return (object)a == (object)b;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return (object)obj != null && !obj._destroyed;
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Cloner.Clone(original, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		// Destroys at the end of the frame (or of the first frame at least t seconds later).
		public static void Destroy(Object obj, float t = 0f)
		{
			if ((object)obj == null)
			{
				return;
			}
			EngineHost._pendingDestroys.Add(new EngineHost.PendingDestroy(obj, Time.time + t));
		}

		public static void DestroyImmediate(Object obj)
		{
			EngineHost.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component)
			{
				go = ((Component)target).gameObject;
			}
			if ((object)go != null)
			{
				go._dontDestroyOnLoad = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			List<Object> found = EngineHost.FindLive(type, true);
			return found.Count > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<Object> found = EngineHost.FindLive(typeof(T), false);
			T[] result = new T[found.Count];
			for (int i = 0; i < found.Count; i++)
			{
				result[i] = (T)found[i];
			}
			return result;
		}
	}
}

// Stand-in for the Unity engine (not Unity): game objects, their components, activation, tags and messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public partial class GameObject : Object
	{
		internal List<Component> _components = new List<Component>();
		internal Transform _transform;
		internal bool _activeSelf = true;
		// A prefab loaded by Resources: not in the scene and gets no messages.
		internal bool _isAsset;
		internal bool _dontDestroyOnLoad;
		internal string _tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, false)
		{
		}

		internal GameObject(string name, bool is_asset)
		{
			_name = name;
			_isAsset = is_asset;
			_transform = new Transform();
			_transform._gameObject = this;
			_components.Add(_transform);
			if (!is_asset)
			{
				EngineHost._objects.Add(this);
			}
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return _tag; }
			set { _tag = value; }
		}

		public Scene scene
		{
			get { return new Scene(_isAsset ? null : (_dontDestroyOnLoad ? "DontDestroyOnLoad" : Application.SceneName())); }
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = _transform; t != null; t = t._parent)
				{
					if (!t._gameObject._activeSelf)
					{
						return false;
					}
				}
				return !_destroyed;
			}
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			bool was_active = activeInHierarchy;
			_activeSelf = value;
			bool now_active = activeInHierarchy;
			if (was_active != now_active)
			{
				EngineHost.OnHierarchyActiveChanged(this, now_active);
			}
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(require.m_Type0) == null)
				{
					AddComponent(require.m_Type0);
				}
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			if (component is Transform)
			{
				// A RectTransform takes the place of the plain Transform.
				_transform.ReplaceWith((Transform)component);
				return component;
			}
			if (componentType.Assembly != typeof(GameObject).Assembly)
			{
				Cloner.FillNulls(component, 0);
			}
			component._gameObject = this;
			_components.Add(component);
			if (!_isAsset)
			{
				if (component is MonoBehaviour)
				{
					EngineHost._behaviours.Add((MonoBehaviour)component);
				}
				if (activeInHierarchy)
				{
					EngineHost.AwakeAndEnable(component);
				}
			}
			return component;
		}

		public T GetComponent<T>()
		{
			for (int i = 0; i < _components.Count; i++)
			{
				if (_components[i] is T)
				{
					return (T)(object)_components[i];
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			for (int i = 0; i < _components.Count; i++)
			{
				if (type.IsInstanceOfType(_components[i]))
				{
					return _components[i];
				}
			}
			return null;
		}

		// By class name, as Unity does for a string.
		public Component GetComponent(string type)
		{
			for (int i = 0; i < _components.Count; i++)
			{
				Type t = _components[i].GetType();
				if (t.Name == type || t.FullName == type)
				{
					return _components[i];
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			for (int i = 0; i < _components.Count; i++)
			{
				if (_components[i] is T)
				{
					result.Add((T)(object)_components[i]);
				}
			}
			return result.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			List<T> result = new List<T>();
			CollectInChildren(_transform, result, false, true);
			return result.Count > 0 ? result[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> result = new List<T>();
			CollectInChildren(_transform, result, includeInactive, false);
			return result.ToArray();
		}

		private static void CollectInChildren<T>(Transform t, List<T> result, bool include_inactive, bool first_only)
		{
			if (!include_inactive && !t._gameObject.activeInHierarchy)
			{
				return;
			}
			List<Component> components = t._gameObject._components;
			for (int i = 0; i < components.Count; i++)
			{
				if (components[i] is T)
				{
					result.Add((T)(object)components[i]);
					if (first_only)
					{
						return;
					}
				}
			}
			for (int i = 0; i < t._children.Count; i++)
			{
				CollectInChildren(t._children[i], result, include_inactive, first_only);
				if (first_only && result.Count > 0)
				{
					return;
				}
			}
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = _transform; t != null; t = t._parent)
			{
				if (t._gameObject.activeInHierarchy)
				{
					Component found = t._gameObject.GetComponent(type);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver, false);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options, false);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			SendMessage(methodName, value, options, true);
		}

		private bool SendMessage(string method_name, object value, SendMessageOptions options, bool has_value)
		{
			bool received = false;
			if (activeInHierarchy && !_isAsset)
			{
				List<Component> components = new List<Component>(_components);
				for (int i = 0; i < components.Count; i++)
				{
					if (components[i] is MonoBehaviour && !components[i]._destroyed)
					{
						received |= EngineHost.CallMessage(components[i], method_name, value, has_value);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + method_name + " has no receiver!");
			}
			return received;
		}

		public void BroadcastMessage(string methodName)
		{
			BroadcastMessage(methodName, SendMessageOptions.RequireReceiver);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			if (!Broadcast(_transform, methodName) && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
			}
		}

		private static bool Broadcast(Transform t, string method_name)
		{
			bool received = t._gameObject.SendMessage(method_name, null, SendMessageOptions.DontRequireReceiver, false);
			List<Transform> children = new List<Transform>(t._children);
			for (int i = 0; i < children.Count; i++)
			{
				received |= Broadcast(children[i], method_name);
			}
			return received;
		}

		// An active object by name, or by a path from a root ("A/B").
		public static GameObject Find(string name)
		{
			bool absolute = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			for (int i = 0; i < EngineHost._objects.Count; i++)
			{
				GameObject go = EngineHost._objects[i];
				if (go._destroyed || go._name != parts[parts.Length - 1] || !go.activeInHierarchy)
				{
					continue;
				}
				Transform t = go._transform;
				int j = parts.Length - 2;
				for (; j >= 0; j--)
				{
					t = t._parent;
					if (t == null || t._gameObject._name != parts[j])
					{
						break;
					}
				}
				if (j < 0 && (!absolute || t._parent == null))
				{
					return go;
				}
			}
			return null;
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> result = new List<GameObject>();
			for (int i = 0; i < EngineHost._objects.Count; i++)
			{
				GameObject go = EngineHost._objects[i];
				if (!go._destroyed && go._tag == tag && go.activeInHierarchy)
				{
					result.Add(go);
				}
			}
			return result.ToArray();
		}
	}
}

// Stand-in for the Unity engine (not Unity): components and behaviours (enabled, with OnEnable/OnDisable).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject _gameObject;

		/// <summary>
		/// These getters, like transform, name and tag below, do not check _destroyed; Unity throws
		/// a MissingReferenceException when a destroyed component is used this way.
		/// </summary>
		public GameObject gameObject
		{
			get { return _gameObject; }
		}

		public Transform transform
		{
			get { return _gameObject._transform; }
		}

		public override string name
		{
			get { return _gameObject.name; }
			set { _gameObject.name = value; }
		}

		public string tag
		{
			get { return _gameObject.tag; }
			set { _gameObject.tag = value; }
		}

		public T GetComponent<T>()
		{
			return _gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return _gameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return _gameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return _gameObject.GetComponents<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return _gameObject.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>()
		{
			return _gameObject.GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return _gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return _gameObject.GetComponentInParent<T>();
		}

		public Component GetComponentInParent(Type type)
		{
			return _gameObject.GetComponentInParent(type);
		}

		/// <summary>
		/// Unity also has SendMessage(name, value) and BroadcastMessage overloads that take a
		/// value; this stub has none of them.
		/// </summary>
		public void SendMessage(string methodName)
		{
			_gameObject.SendMessage(methodName);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			_gameObject.SendMessage(methodName, options);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			_gameObject.SendMessage(methodName, value, options);
		}

		public void BroadcastMessage(string methodName)
		{
			_gameObject.BroadcastMessage(methodName);
		}

		public void BroadcastMessage(string methodName, SendMessageOptions options)
		{
			_gameObject.BroadcastMessage(methodName, options);
		}
	}

	public partial class Behaviour : Component
	{
		internal bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
				{
					return;
				}
				_enabled = value;
				MonoBehaviour behaviour = this as MonoBehaviour;
				if ((object)behaviour == null || _destroyed || _gameObject._isAsset || !_gameObject.activeInHierarchy)
				{
					return;
				}
				if (value && !behaviour._onEnableCalled)
				{
					behaviour._onEnableCalled = true;
					EngineHost.CallMessage(behaviour, "OnEnable", null, false);
				}
				else if (!value && behaviour._onEnableCalled)
				{
					behaviour._onEnableCalled = false;
					EngineHost.CallMessage(behaviour, "OnDisable", null, false);
				}
			}
		}

		public bool isActiveAndEnabled
		{
			get { return _enabled && !_destroyed && _gameObject.activeInHierarchy; }
		}
	}
}

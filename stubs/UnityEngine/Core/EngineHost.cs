// Stand-in for the Unity engine (not Unity): the host API (not Unity's), with the frame loop, the messages and the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineHost
	{
		// Answers Application.CanStreamedLevelBeLoaded.
		public static Func<string, bool> levelExists;
		// Called by a level load once the old scene is destroyed, to build the new scene's root objects.
		public static Action<string> onSceneLoad;
		// The project's script execution order, which Unity keeps in its project settings and not in
		// the scripts: set by the host by class name; lower runs first, others at 0 in their order.
		public static Dictionary<string, int> executionOrder = new Dictionary<string, int>();

		internal static List<GameObject> _objects = new List<GameObject>();
		internal static List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
		internal static List<PendingDestroy> _pendingDestroys = new List<PendingDestroy>();
		internal static List<PendingInvoke> _invokes = new List<PendingInvoke>();
		internal static string _pendingLevel;
		// Counts level loads, so each load of a level is a new scene.
		internal static int _sceneLoads;
		private static Dictionary<Type, Dictionary<string, MethodInfo[]>> _messages = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		internal struct PendingDestroy
		{
			public Object obj;
			public float time;

			public PendingDestroy(Object obj, float time)
			{
				this.obj = obj;
				this.time = time;
			}
		}

		internal class PendingInvoke
		{
			public MonoBehaviour target;
			public string method;
			public float time;

			public PendingInvoke(MonoBehaviour target, string method, float time)
			{
				this.target = target;
				this.method = method;
				this.time = time;
			}
		}

		public static void RunFrames(int count, float deltaTime = 1f / 60f)
		{
			for (int i = 0; i < count; i++)
			{
				RunFrame(deltaTime);
			}
		}

		public static void RunFrame(float deltaTime = 1f / 60f)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = deltaTime;
			Time.unscaledTime += deltaTime;
			Time.deltaTime = deltaTime * Time.timeScale;
			Time.time += Time.deltaTime;

			RunStarts();
			// As in Unity, no fixed step runs while time is stopped.
			if (Time.timeScale > 0f)
			{
				RunBehaviours("FixedUpdate");
				Triggers.Run();
				Coroutines.Resume(typeof(WaitForFixedUpdate));
			}
			RunBehaviours("Update");
			Coroutines.Resume(null);
			RunInvokes();
			RunBehaviours("LateUpdate");
			RunBehaviours("OnGUI");
			Coroutines.Resume(typeof(WaitForEndOfFrame));
			RunDestroys();
			if (_pendingLevel != null)
			{
				LoadPendingLevel();
				// What the new scene destroyed while waking goes now, before it would start.
				RunDestroys();
			}
			_objects.RemoveAll(IsDestroyed);
			_behaviours.RemoveAll(IsDestroyed);
			// Animations, particles, audio and input move on (Misc/EngineHostComponents.cs).
			EndFrameComponents();
		}

		// Destroys every object (without messages) and clears time, input and pending work.
		public static void Reset()
		{
			foreach (GameObject go in _objects)
			{
				go._destroyed = true;
				foreach (Component c in go._components)
				{
					c._destroyed = true;
				}
			}
			_objects.Clear();
			_behaviours.Clear();
			_pendingDestroys.Clear();
			_invokes.Clear();
			Coroutines._running.Clear();
			Triggers.Clear();
			_pendingLevel = null;
			Time.deltaTime = 0f;
			Time.time = 0f;
			Time.timeScale = 1f;
			Time.unscaledDeltaTime = 0f;
			Time.unscaledTime = 0f;
			Time.frameCount = 0;
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
			Application._levelIndices.Clear();
			Resources._cache.Clear();
			PlayerPrefs._values = null;
			ResetComponents();
		}

		private static bool IsDestroyed(Object obj)
		{
			return obj._destroyed;
		}

		private static void RunStarts()
		{
			bool started = true;
			while (started)
			{
				started = false;
				MonoBehaviour[] behaviours = _behaviours.ToArray();
				for (int i = 0; i < behaviours.Length; i++)
				{
					MonoBehaviour b = behaviours[i];
					if (!b._started && b._awoken && b.isActiveAndEnabled)
					{
						b._started = true;
						started = true;
						CallMessage(b, "Start", null, false);
					}
				}
			}
		}

		private static void RunBehaviours(string message)
		{
			MonoBehaviour[] behaviours = _behaviours.OrderBy(ExecutionOrder).ToArray();
			for (int i = 0; i < behaviours.Length; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (b._started && b.isActiveAndEnabled)
				{
					CallMessage(b, message, null, false);
				}
			}
		}

		private static int ExecutionOrder(MonoBehaviour behaviour)
		{
			int order;
			return executionOrder.TryGetValue(behaviour.GetType().Name, out order) ? order : 0;
		}

		private static void RunInvokes()
		{
			PendingInvoke[] invokes = _invokes.ToArray();
			for (int i = 0; i < invokes.Length; i++)
			{
				PendingInvoke invoke = invokes[i];
				if (invoke.time > Time.time)
				{
					continue;
				}
				_invokes.Remove(invoke);
				if (!invoke.target._destroyed && !CallMessage(invoke.target, invoke.method, null, false))
				{
					Debug.LogError("Trying to Invoke method: " + invoke.target.GetType().Name + "." + invoke.method + " couldn't be called.");
				}
			}
		}

		private static void RunDestroys()
		{
			PendingDestroy[] destroys = _pendingDestroys.ToArray();
			_pendingDestroys.Clear();
			for (int i = 0; i < destroys.Length; i++)
			{
				if (destroys[i].time <= Time.time)
				{
					DestroyNow(destroys[i].obj);
				}
				else
				{
					_pendingDestroys.Add(destroys[i]);
				}
			}
		}

		private static void LoadPendingLevel()
		{
			string name = _pendingLevel;
			_pendingLevel = null;
			GameObject[] objects = _objects.ToArray();
			for (int i = 0; i < objects.Length; i++)
			{
				GameObject go = objects[i];
				if (!go._destroyed && go._transform._parent == null && !go._dontDestroyOnLoad)
				{
					DestroyNow(go);
				}
			}
			int index;
			if (!Application._levelIndices.TryGetValue(name, out index))
			{
				index = Application._levelIndices.Count;
				Application._levelIndices[name] = index;
			}
			Application.loadedLevelName = name;
			Application.loadedLevel = index;
			_sceneLoads++;
			if (onSceneLoad != null)
			{
				onSceneLoad(name);
			}
			SendToAll("OnLevelWasLoaded", index, true);
		}

		// Sends a message to every script on the active objects.
		internal static void SendToAll(string message, object value, bool has_value)
		{
			MonoBehaviour[] behaviours = _behaviours.ToArray();
			for (int i = 0; i < behaviours.Length; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (!b._destroyed && b._gameObject.activeInHierarchy)
				{
					CallMessage(b, message, value, has_value);
				}
			}
		}

		internal static List<Object> FindLive(Type type, bool first_only)
		{
			List<Object> result = new List<Object>();
			for (int i = 0; i < _objects.Count; i++)
			{
				GameObject go = _objects[i];
				if (go._destroyed || !go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					result.Add(go);
				}
				for (int j = 0; j < go._components.Count; j++)
				{
					if (type.IsInstanceOfType(go._components[j]))
					{
						result.Add(go._components[j]);
					}
				}
				if (first_only && result.Count > 0)
				{
					break;
				}
			}
			return result;
		}

		// Calls a message method (public or not) on a script; false if it has none.
		// An exception is logged and the caller goes on, as in Unity.
		internal static bool CallMessage(Component target, string message, object value, bool has_value)
		{
			MethodInfo method = FindMessage(target.GetType(), message, value, has_value);
			if (method == null)
			{
				return false;
			}
			object[] args = null;
			ParameterInfo[] parameters = method.GetParameters();
			if (parameters.Length == 1)
			{
				Type type = parameters[0].ParameterType;
				args = new object[] { value == null && type.IsValueType ? Activator.CreateInstance(type) : value };
			}
			try
			{
				object result = method.Invoke(target, args);
				if (result is IEnumerator && target is MonoBehaviour)
				{
					((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException != null ? e.InnerException : e);
			}
			return true;
		}

		private static MethodInfo FindMessage(Type type, string message, object value, bool has_value)
		{
			Dictionary<string, MethodInfo[]> methods;
			if (!_messages.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo[]>();
				_messages[type] = methods;
			}
			MethodInfo[] found;
			if (!methods.TryGetValue(message, out found))
			{
				found = new MethodInfo[0];
				for (Type t = type; t != null && found.Length == 0; t = t.BaseType)
				{
					List<MethodInfo> list = new List<MethodInfo>();
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == message && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters)
						{
							list.Add(m);
						}
					}
					found = list.ToArray();
				}
				methods[message] = found;
			}
			// The method with the parameter when a value is sent and it fits, else the one without.
			MethodInfo best = null;
			for (int i = 0; i < found.Length; i++)
			{
				ParameterInfo[] parameters = found[i].GetParameters();
				bool fits = parameters.Length == 1 && has_value && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value));
				if (fits || best == null && (parameters.Length == 0 || !has_value))
				{
					best = found[i];
					if (fits)
					{
						break;
					}
				}
			}
			return best;
		}

		// Awake (once) then OnEnable, for a script on an active object.
		internal static void AwakeAndEnable(Component component)
		{
			MonoBehaviour b = component as MonoBehaviour;
			if ((object)b == null || b._destroyed || !b._gameObject.activeInHierarchy)
			{
				return;
			}
			if (!b._awoken)
			{
				b._awoken = true;
				CallMessage(b, "Awake", null, false);
			}
			if (b._enabled && !b._onEnableCalled && !b._destroyed && b._gameObject.activeInHierarchy)
			{
				b._onEnableCalled = true;
				CallMessage(b, "OnEnable", null, false);
			}
		}

		internal static void OnHierarchyActiveChanged(GameObject go, bool active)
		{
			if (go._isAsset)
			{
				return;
			}
			if (active)
			{
				Activate(go._transform);
			}
			else
			{
				Deactivate(go._transform);
			}
		}

		private static void Activate(Transform t)
		{
			GameObject go = t._gameObject;
			Component[] components = go._components.ToArray();
			for (int i = 0; i < components.Length; i++)
			{
				AwakeAndEnable(components[i]);
			}
			Transform[] children = t._children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				if (children[i]._gameObject._activeSelf)
				{
					Activate(children[i]);
				}
			}
		}

		private static void Deactivate(Transform t)
		{
			GameObject go = t._gameObject;
			Component[] components = go._components.ToArray();
			for (int i = 0; i < components.Length; i++)
			{
				MonoBehaviour b = components[i] as MonoBehaviour;
				if ((object)b != null && b._onEnableCalled)
				{
					b._onEnableCalled = false;
					CallMessage(b, "OnDisable", null, false);
				}
			}
			Coroutines.StopAllOn(go);
			Transform[] children = t._children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				if (children[i]._gameObject._activeSelf)
				{
					Deactivate(children[i]);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj._destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component component = obj as Component;
			if ((object)go != null)
			{
				if (go._isAsset)
				{
					Debug.LogError("Destroying assets is not permitted to avoid data loss.");
					return;
				}
				if (go.activeInHierarchy)
				{
					Deactivate(go._transform);
				}
				DestroyTree(go._transform);
				if (go._transform._parent != null)
				{
					go._transform._parent._children.Remove(go._transform);
				}
			}
			else if (component is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + component.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			}
			else if ((object)component != null)
			{
				MonoBehaviour b = component as MonoBehaviour;
				if ((object)b != null)
				{
					if (b._onEnableCalled)
					{
						b._onEnableCalled = false;
						CallMessage(b, "OnDisable", null, false);
					}
					if (b._awoken)
					{
						CallMessage(b, "OnDestroy", null, false);
					}
					Coroutines.StopAll(b);
				}
				component._gameObject._components.Remove(component);
				component._destroyed = true;
			}
			else
			{
				obj._destroyed = true;
			}
		}

		private static void DestroyTree(Transform t)
		{
			GameObject go = t._gameObject;
			Component[] components = go._components.ToArray();
			for (int i = 0; i < components.Length; i++)
			{
				MonoBehaviour b = components[i] as MonoBehaviour;
				if ((object)b != null && b._awoken && !b._destroyed)
				{
					CallMessage(b, "OnDestroy", null, false);
				}
			}
			Coroutines.StopAllOn(go);
			Transform[] children = t._children.ToArray();
			for (int i = 0; i < children.Length; i++)
			{
				DestroyTree(children[i]);
			}
			for (int i = 0; i < components.Length; i++)
			{
				components[i]._destroyed = true;
			}
			go._destroyed = true;
		}
	}
}

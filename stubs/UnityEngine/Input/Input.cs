// Stand-in for the Unity engine (not Unity): keyboard, mouse and axis input, as fed by the host through EngineHost (nothing is pressed by default).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static HashSet<KeyCode> _held = new HashSet<KeyCode>();
		// In the order they were pressed; "Down" lasts for the frame after the press.
		internal static List<KeyCode> _down = new List<KeyCode>();
		internal static Dictionary<string, float> _axes = new Dictionary<string, float>();
		internal static Vector3 _mousePosition;

		public static bool anyKey
		{
			get { return _held.Count > 0; }
		}

		public static Vector3 mousePosition
		{
			get { return _mousePosition; }
		}

		// The wheel is the "Mouse ScrollWheel" axis.
		public static Vector2 mouseScrollDelta
		{
			get { return new Vector2(0f, GetAxisRaw("Mouse ScrollWheel")); }
		}

		public static bool GetKey(KeyCode key)
		{
			return _held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return _down.Contains(key);
		}

		public static bool GetMouseButton(int button)
		{
			return GetKey(KeyCode.Mouse0 + button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return GetKeyDown(KeyCode.Mouse0 + button);
		}

		public static float GetAxisRaw(string axisName)
		{
			float value;
			_axes.TryGetValue(axisName, out value);
			return value;
		}

		internal static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed && _held.Add(key))
			{
				_down.Add(key);
			}
			else if (!pressed)
			{
				_held.Remove(key);
			}
		}

		internal static void EndFrame()
		{
			_down.Clear();
		}

		internal static void Reset()
		{
			_held.Clear();
			_down.Clear();
			_axes.Clear();
			_mousePosition = Vector3.zero;
		}
	}

	public enum EventType
	{
		MouseDown = 0,
		KeyDown = 4,
		Layout = 8
	}

	// The GUI event of this frame: the first key or mouse button pressed in it, else a Layout event.
	public class Event
	{
		public EventType type = EventType.Layout;
		public KeyCode keyCode = KeyCode.None;
		public int button;

		public static Event current
		{
			get
			{
				Event e = new Event();
				if (Input._down.Count > 0)
				{
					KeyCode key = Input._down[0];
					if (key >= KeyCode.Mouse0 && key <= KeyCode.Mouse6)
					{
						e.type = EventType.MouseDown;
						e.button = key - KeyCode.Mouse0;
					}
					else
					{
						e.type = EventType.KeyDown;
						e.keyCode = key;
					}
				}
				return e;
			}
		}

		public bool isKey
		{
			get { return type == EventType.KeyDown; }
		}
	}
}

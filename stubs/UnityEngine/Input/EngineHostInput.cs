// Stand-in for the Unity engine: the host's input feed (not Unity's API). What is set here holds until set again.
namespace UnityEngine
{
	public static partial class EngineHost
	{
		// Presses or releases a key (mouse buttons are KeyCode.Mouse0...); GetKeyDown sees a press for the next frame only.
		public static void SetKey(KeyCode key, bool pressed)
		{
			Input.SetKey(key, pressed);
		}

		// Sets an axis read by Input.GetAxisRaw, e.g. "Mouse X" or "Mouse ScrollWheel" (which is also Input.mouseScrollDelta.y).
		public static void SetAxis(string axisName, float value)
		{
			Input._axes[axisName] = value;
		}
	}
}

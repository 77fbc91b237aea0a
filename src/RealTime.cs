using UnityEngine;

/// <summary>
/// Real frame time for menus, captions and effects that keep running while the game is paused or
/// slowed: unlike Time.deltaTime it ignores Time.timeScale.
/// </summary>
public static class RealTime
{
	public static float deltaTime
	{
		get { return Time.unscaledDeltaTime; }
	}
}

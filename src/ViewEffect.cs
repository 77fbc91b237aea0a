using UnityEngine;

/// <summary>
/// Holder of the first-person camera that plays short view kicks (jump, land, hurt, weapon fire)
/// from its Animation. A kick does not cut off a stronger one that is still playing.
/// </summary>
public class ViewEffect : MonoBehaviour
{
	protected string _currentKick;
	protected int _currentStrength;

	public void Kick(string name, int strength = 1)
	{
		Animation view_animation = GetComponent<Animation>();
		if (_currentKick != null && _currentStrength > strength && view_animation.IsPlaying(_currentKick))
		{
			return;
		}
		_currentKick = name;
		_currentStrength = strength;
		// Rewound first so a repeated kick starts over.
		view_animation.Rewind(name);
		view_animation.Play(name);
	}
}

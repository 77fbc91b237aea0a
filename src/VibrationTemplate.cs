using UnityEngine;
using System.Collections.Generic;
using MoonSharp.Interpreter;

/// <summary>
/// A named gamepad rumble (Resources "Vibration Templates/"), played through GameInput.
/// </summary>
[MoonSharpUserData]
public class VibrationTemplate : MonoBehaviour
{
	public List<GameInput.GamepadVibration> vibrations;

	/// <summary>
	/// Strength multiplies every curve, e.g. explosions pass less the farther away they are.
	/// </summary>
	public void Apply(float strength = 1f)
	{
		foreach (GameInput.GamepadVibration vibration in vibrations)
		{
			GameInput.GetInstance().Vibrate(vibration, strength);
		}
	}
}

/*
 * Holds an editable list of joystick button definitions and looks one up by key code or by axis
 * name, returning the first match or null.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class JoystickButtonDefinition {
	public string niceName;
	public KeyCode joystickButton;
	public string axisName;
	public string icon;
}

public class JoystickDefinition : MonoBehaviour {
	public List<JoystickButtonDefinition> button_definitions;

	public JoystickButtonDefinition GetButton(KeyCode keycode) {
		foreach (JoystickButtonDefinition button in button_definitions) {
			if (button.joystickButton == keycode) {
				return button;
			}
		}
		return null;
	}

	/// <summary>
	/// Axis names are matched with ==, so a lookup needs the exact, case-sensitive string.
	/// </summary>
	public JoystickButtonDefinition GetButton(string axis_name) {
		foreach (JoystickButtonDefinition button in button_definitions) {
			if (button.axisName == axis_name) {
				return button;
			}
		}
		return null;
	}
}

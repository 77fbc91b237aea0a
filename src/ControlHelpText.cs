/*
 * Shows help text on a UI Text, replacing each [code] with the icon text GameInput returns for it,
 * and re-renders when the input method changes. With useInputDependentText it picks the mouse or
 * joypad string. Otherwise it re-renders the last string set, starting from the Text's authored
 * content.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControlHelpText : MonoBehaviour {
	public bool useInputDependentText = false;
	public string mouseText = string.Empty;
	public string joypadText = string.Empty;
	protected string _currentString;
	protected Text _text;
	protected GameInput _gameInput;
	public void Awake() {
		_text = GetComponent<Text>();
		_gameInput = GameInput.GetInstance();
		SetText(_text.text);
	}
	public void OnEnable() {
		_gameInput.inputChangeCallback += Refresh;
		Refresh();
	}
	public void OnDisable() {
		_gameInput.inputChangeCallback -= Refresh;
	}
	public void Refresh() {
		if (useInputDependentText) {
			if (_gameInput.joystickActive) {
				SetText(joypadText);
			} else {
				SetText(mouseText);
			}
		} else {
			SetText(_currentString);
		}
	}
	public void SetText(string new_text) {
		_currentString = new_text;
		string intext = new_text;
		int open = -1;
		int close = -1;
		// Each pass replaces the first '[' and first ']', so "Press [Accept]" becomes "Press "
		// followed by the icon text. The loop stops when no '[' remains or the first ']' comes
		// before it.
		do {
			open = intext.IndexOf('[');
			close = intext.IndexOf(']');
			if (open >= 0 && close >= open) {
				string controlCode = intext.Substring(open + 1, close - open - 1);
				intext = intext.Substring(0, open) + _gameInput.GetIcon(controlCode) + intext.Substring(close + 1);
			}
		} while (open >= 0 && close >= open);
		_text.text = intext;
	}
}

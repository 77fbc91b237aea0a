/*
 * Turns a Unity KeyCode into a short display label. Digit-row keys become their digit, letters
 * their capital, and mouse buttons LMB, RMB or MMB. Modifier, bracket, arrow and parenthesis keys
 * get spelled-out names with a side word and a space. Any other key falls back to its enum name.
 */
using UnityEngine;

public class KeyNameUtil : MonoBehaviour {
	/// <summary>
	/// Static, so it can be called without an instance even though the class derives from
	/// MonoBehaviour.
	/// </summary>
	public static string GetKeyName(KeyCode key) {
		switch(key) {
			// Top-row digit keys drop the enum prefix; for example, Alpha7 gives "7" rather than
			// "Alpha7".
			case(KeyCode.Alpha0):
				return "0";
			case(KeyCode.Alpha1):
				return "1";
			case(KeyCode.Alpha2):
				return "2";
			case(KeyCode.Alpha3):
				return "3";
			case(KeyCode.Alpha4):
				return "4";
			case(KeyCode.Alpha5):
				return "5";
			case(KeyCode.Alpha6):
				return "6";
			case(KeyCode.Alpha7):
				return "7";
			case(KeyCode.Alpha8):
				return "8";
			case(KeyCode.Alpha9):
				return "9";
            // Each letter key returns the same single capital that the ToString fallback would
            // give.
            case (KeyCode.A):
                return "A";
            case (KeyCode.B):
                return "B";
            case (KeyCode.C):
                return "C";
            case (KeyCode.D):
                return "D";
            case (KeyCode.E):
                return "E";
            case (KeyCode.F):
                return "F";
            case (KeyCode.G):
                return "G";
            case (KeyCode.H):
                return "H";
            case (KeyCode.I):
                return "I";
            case (KeyCode.J):
                return "J";
            case (KeyCode.K):
                return "K";
            case (KeyCode.L):
                return "L";
            case (KeyCode.M):
                return "M";
            case (KeyCode.N):
                return "N";
            case (KeyCode.O):
                return "O";
            case (KeyCode.P):
                return "P";
            case (KeyCode.Q):
                return "Q";
            case (KeyCode.R):
                return "R";
            case (KeyCode.S):
                return "S";
            case (KeyCode.T):
                return "T";
            case (KeyCode.U):
                return "U";
            case (KeyCode.V):
                return "V";
            case (KeyCode.W):
                return "W";
            case (KeyCode.X):
                return "X";
            case (KeyCode.Y):
                return "Y";
            case (KeyCode.Z):
                return "Z";
			// Unity numbers mouse buttons left, right and middle as Mouse0, Mouse1 and Mouse2.
			case(KeyCode.Mouse0):
				return "LMB";
			case(KeyCode.Mouse1):
				return "RMB";
			case(KeyCode.Mouse2):
				return "MMB";
			case(KeyCode.Escape):
				return "ESC";
			// Left and right variants are named separately; for example, LeftShift becomes "Left
			// Shift" instead of the run-together enum name.
			case(KeyCode.LeftShift):
				return "Left Shift";
			case(KeyCode.RightShift):
				return "Right Shift";
			case(KeyCode.Tab):
				return "Tab";
			case(KeyCode.LeftControl):
				return "Left Control";
			case(KeyCode.RightControl):
				return "Right Control";
			case(KeyCode.LeftCommand):
				return "Left Command";
			case(KeyCode.RightCommand):
				return "Right Command";
			case (KeyCode.LeftWindows):
				return "Left Windows";
			case (KeyCode.RightWindows):
				return "Right Windows";
			case(KeyCode.LeftBracket):
				return "Left Bracket";
			case(KeyCode.RightBracket):
				return "Right Bracket";
			case(KeyCode.LeftArrow):
				return "Left Arrow";
			case(KeyCode.RightArrow):
				return "Right Arrow";
			case(KeyCode.UpArrow):
				return "Up Arrow";
			case(KeyCode.DownArrow):
				return "Down Arrow";
			case (KeyCode.LeftParen):
				return "Left Parenthesis";
			case (KeyCode.RightParen):
				return "Right Parenthesis";
		}
		// Keys not listed return the KeyCode enum name; for example, KeyCode.Space gives "Space"
		// and KeyCode.F1 gives "F1".
		return key.ToString();
	}
}

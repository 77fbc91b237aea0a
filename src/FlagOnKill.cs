/// <summary>
/// On kill, adds a non-empty flag as a key globally or, when globalFlag is false, to the player.
/// </summary>
public class FlagOnKill : OnKill {
	public string flag = string.Empty;
	public bool globalFlag = true;

	public override void OnKilled ()
	{
		if (flag != string.Empty) {
			if (globalFlag) {
				Globals.GetInstance ().AddKey (flag);
			} else {
				Globals.GetInstance ().GetPlayer ().AddKey (flag);
			}
		}
	}
}

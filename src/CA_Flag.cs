/*
 * Adds or removes a named key, then completes at once. The key goes to the global store or to the
 * player, chosen by globalFlag.
 */
using UnityEngine;

public class CA_Flag : CutsceneAction
{
	public string flag;
	public bool value = true;
	public bool globalFlag = true;
	protected Player _player;

	public override void Activate()
	{
		_player = Globals.GetInstance().GetPlayer();
		// When globalFlag is false, the player fetched above gets the key instead.
		if (globalFlag)
		{
			if (value)
			{
				Globals.GetInstance().AddKey(flag);
			}
			else
			{
				Globals.GetInstance().RemoveKey(flag);
			}
		}
		else
		{
			if (value)
			{
				_player.AddKey(flag);
			}
			else
			{
				_player.RemoveKey(flag);
			}
		}
		Complete();
	}
}

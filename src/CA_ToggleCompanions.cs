/*
 * Shows or hides each of the player's companions and completes at once. Nothing changes when the
 * companion list is null.
 */
using UnityEngine;

public class CA_ToggleCompanions : CutsceneAction
{
	public bool active;

	public override void Activate()
	{
		if (Globals.GetInstance().GetPlayer().companions != null)
		{
			foreach (BaseCharacter character in Globals.GetInstance().GetPlayer().companions)
			{
				character.gameObject.SetActive( active );
				Debug.Log( "Set " + character.gameObject + " active: " + active );
			}
		}

		Complete();
	}

	public override void Skip()
	{
		if (Globals.GetInstance().GetPlayer().companions != null)
		{
			// Skip repeats the same toggle without logging, so a skipped step still leaves the
			// companions in the intended state.
			foreach (BaseCharacter character in Globals.GetInstance().GetPlayer().companions)
			{
				character.gameObject.SetActive( active );
			}
		}

		Complete();
	}
}

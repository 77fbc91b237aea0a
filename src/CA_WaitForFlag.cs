/*
 * Holds the cutscene until the running cutscene has the required flag. It checks at activation and
 * on every frame after.
 */
using UnityEngine;

public class CA_WaitForFlag : CutsceneAction
{
	public string requiredFlag;

	public override void Activate()
	{
		CompleteIfFlagged();
	}

	public override void Update()
	{
		CompleteIfFlagged();
	}

	public void CompleteIfFlagged()
	{
		if (_context.HasFlag(requiredFlag))
		{
			Complete();
		}
	}
}

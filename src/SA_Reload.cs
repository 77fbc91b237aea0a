using UnityEngine;

/// <summary>
/// Reloads the owner's equipped weapon and completes in the same call.
/// </summary>
public class SA_Reload : SpecialAttackAction
{
	public override void Activate()
	{
		_context.GetOwner().GetEquippedWeapon().Reload();
		Complete();
	}
}

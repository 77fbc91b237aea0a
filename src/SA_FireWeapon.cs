using UnityEngine;

/// <summary>
/// Makes the owner's equipped weapon fire one shot and completes in the same call.
/// </summary>
public class SA_FireWeapon : SpecialAttackAction
{
	public override void Activate()
	{
		_context.GetOwner().GetEquippedWeapon().FireShot();
		Complete();
	}
}

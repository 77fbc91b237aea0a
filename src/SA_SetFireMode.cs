using UnityEngine;

/// <summary>
/// Sets an enemy owner's fire mode to a configured value and completes.
/// </summary>
public class SA_SetFireMode : SpecialAttackAction
{
	public Enemy.AIFireMode mode;

	public override void Activate()
	{
		(_context.GetOwner() as Enemy).fireMode = mode;
		Complete();
	}
}

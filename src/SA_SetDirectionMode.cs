using UnityEngine;

/// <summary>
/// Sets the owner's AI direction mode to a configured value and completes.
/// </summary>
public class SA_SetDirectionMode : SpecialAttackAction
{
	public BaseCharacter.AIDirectionMode directionMode;

	public override void Activate()
	{
		_context.GetOwner().directionMode = directionMode;
		Complete();
	}
}

/*
 * Turns an enemy's desired facing by a fixed Euler offset and completes at once; with snap set,
 * the look direction jumps to the new facing as well.
 */
using UnityEngine;

public class SA_AdjustDirection : SpecialAttackAction
{
	public bool snap;
	public Vector3 adjustment = Vector3.zero;

	public override void Activate()
	{
		Enemy enemy = _context.GetOwner() as Enemy;
		// Post-multiplying applies the offset in the frame of the current desired direction, so
		// (0, 90, 0) means a further quarter turn about the enemy's own up axis.
		Quaternion newDirection = enemy.GetDesiredDirection()*Quaternion.Euler(adjustment);
		if (snap)
		{
			enemy.SetDesiredDirection(newDirection);
			enemy.SetLookDirection(newDirection);
		}
		else
		{
			enemy.SetDesiredDirection(newDirection);
		}
		Complete();
	}
}

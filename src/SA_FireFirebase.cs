/*
 * Fires a fire base from the action's owner along its shoot direction. A count of one or less
 * fires once inside Activate and completes there. A larger count is spread over Think calls, one
 * shot per delay interval, and completes only after the interval following the last shot has run
 * out.
 */
using UnityEngine;

public class SA_FireFireBase : SpecialAttackAction 
{
	public FireBase fireBase;
	public float delay;
	public Vector3 addedAimEuler = Vector3.zero;
	public int count = 1;
	
	protected float _currentDelay = 0f;
	protected int _shotsLeft = 1;

	public override void Activate()
	{
		if (this.count <= 1)
		{
			// The added Euler is applied after the shoot rotation, so it offsets the aim relative
			// to where the owner already shoots.
			Vector3 aim_direction = this._context.GetOwner().GetShootDirection()*Quaternion.Euler(this.addedAimEuler)*Vector3.forward;
			this._context.GetOwner().IgnoreRays(true);
			this.fireBase.Fire(this._context.GetOwner(), aim_direction);
			this._context.GetOwner().IgnoreRays(false);
			Complete();
		}
		else
		{
			// Example: count 3 and delay 0.2 give shots near 0, 0.2 and 0.4 seconds, and
			// completion near 0.6.
			this._shotsLeft = this.count;
		}
	}
	
	public override void Think()
	{
		if (this._currentDelay > 0f)
		{
			this._currentDelay -= Time.deltaTime;
		}
		if (this._shotsLeft > 0)
		{
			if (this._currentDelay <= 0f)
			{
				Vector3 aim_direction = this._context.GetOwner().GetShootDirection()*Quaternion.Euler(this.addedAimEuler)*Vector3.forward;
				this._context.GetOwner().IgnoreRays(true);
				this.fireBase.Fire(this._context.GetOwner(), aim_direction);
				this._context.GetOwner().IgnoreRays(false);
				this._currentDelay = this.delay;
				this._shotsLeft--;
			}
		}
		else if (this._currentDelay <= 0f)
		{
			Complete();
		}
	}
}

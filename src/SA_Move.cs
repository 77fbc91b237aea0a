/*
 * Drives the owner's desired movement on every Think for duration seconds, then completes. A
 * collider-hit callback can end it early. That callback is registered in Activate and unregistered
 * in Deactivate, and in both cases only when stopCondition is not None.
 */
using UnityEngine;

public class SA_Move : SpecialAttackAction
{
    /// <summary>
    /// None ignores hits. Character stops on hitting a character, World stops on hitting anything
    /// that is not a character, and Both stops on any hit.
    /// </summary>
    public enum StopCondition
    {
        None,
        Character,
        World,
        Both
    }

    public Vector3 movement = Vector3.zero;
    public bool snapMovement;
    public float duration;
    public StopCondition stopCondition = StopCondition.None;
    public bool facingOriented = false;
	
	protected float _timeLeft;
	
	public override void Activate()
	{
		if (this.stopCondition != StopCondition.None)
		{
			this._context.GetOwner().RegisterColliderHitCallback(new BaseCharacter.ColliderHitCallback(OnColliderHit));
		}
		this._timeLeft = this.duration;
		base.Activate();
	}
	
	public override void Deactivate()
	{
		if (this.stopCondition != StopCondition.None)
		{
			this._context.GetOwner().UnregisterColliderHitCallback(new BaseCharacter.ColliderHitCallback(OnColliderHit));
		}
		base.Deactivate();
	}
	
	public void OnColliderHit(ControllerColliderHit hit)
	{
		if (this.stopCondition == StopCondition.Both)
		{
			Complete();
			return;
		}
    	// A collider that resolves to no character counts as a world hit.
    	BaseCharacter target = BaseCharacter.GetCharacterFromCollider(hit.collider);
        if (target != null)
        {
			if (this.stopCondition == StopCondition.Character)
			{
				Complete();
				return;
			}
		}
		else if (this.stopCondition == StopCondition.World)
		{
			Complete();
			return;
		}
	}

	public override void Think()
	{
  		// Example: movement (0, 3, 4) has magnitude 5. Under an identity look rotation, the y part
  		// is dropped, leaving (0, 0, 4). This normalizes to (0, 0, 1) and is scaled back to (0, 0,
  		// 5), so vertical input becomes horizontal speed.
  		float magnitude = movement.magnitude;
		Vector3 aligned_movement = _context.GetOwner().GetLookDirection() * movement;
		aligned_movement.y = 0;
		aligned_movement.Normalize();
		aligned_movement *= magnitude;
		// With facingOriented, the raw movement goes through with the flag set to true instead of
		// the world-aligned vector.
		if (this.facingOriented)
			_context.GetOwner().SetDesiredMovement(movement, snapMovement, true);
		else
			_context.GetOwner().SetDesiredMovement(aligned_movement, snapMovement, false);

		this._timeLeft -= Time.deltaTime;
		if (this._timeLeft <= 0f)
		{
			Complete();
		}
	}
}

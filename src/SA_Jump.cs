/*
 * Makes the owner jump as soon as it is grounded. The action completes right after the jump, or,
 * with completeOnLand, on a later Think where the owner is grounded again.
 */
using UnityEngine;

public class SA_Jump : SpecialAttackAction
{
    public bool completeOnLand = false;

    protected bool _jumped = false;

    public override void Activate()
    {
        // Resetting here lets the same action jump again each time it is activated.
        this._jumped = false;
        base.Activate();
    }

    public override void Think()
    {
        if (!this._jumped)
        {
            if (_context.GetOwner().IsGrounded())
            {
                this._jumped = true;
                _context.GetOwner().Jump();

                if (!this.completeOnLand)
                {
                    Complete();
                }
            }
        }
        else
        {
            if (completeOnLand && _context.GetOwner().IsGrounded())
                Complete();
        }
    }
}

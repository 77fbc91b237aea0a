using UnityEngine;

/// <summary>
/// One step of a special attack. The attack thinks the current step each frame until it calls
/// Complete, then starts the next one.
/// </summary>
public class SpecialAttackAction : MonoBehaviour
{
	private bool _isComplete = false;
	protected SpecialAttack _context;

	public void DoActivate(SpecialAttack context)
	{
		// Resetting the flag lets the same step run again on the next use of the attack.
		_isComplete = false;
		_context = context;
		Activate();
	}

	/// <summary>
	/// Skips a step that was never started, so steps such as SA_SetGameobjectActive can still
	/// leave things as the finished attack would.
	/// </summary>
	public void DoSkip(SpecialAttack context)
	{
		_context = context;
		Skip();
	}

	public virtual void Activate(){}

	public virtual void Think(){}

	public virtual void Skip(){}

	public virtual void Deactivate(){}

	public bool IsComplete()
	{
		return _isComplete;
	}

	public void Complete()
	{
		// Deactivate runs before the flag, so cleanup still sees live state.
		Deactivate();
		_isComplete = true;
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// An attack made of SpecialAttackAction steps under this object, run one at a time in order.
/// The owner calls Activate, then Think each frame; onComplete fires once every step is done or
/// the attack is skipped.
/// </summary>
public class SpecialAttack : MonoBehaviour
{
	public delegate void Callback();
	public Callback onComplete;

	/// <summary>
	/// A knockback with force skips a cancelable attack; one that is not cancelable ignores the
	/// force.
	/// </summary>
	public bool cancelable = true;
	/// <summary>
	/// Cullable attacks are not chosen while the enemy's logic is culled.
	/// </summary>
	public bool cullable = true;
	/// <summary>
	/// Chance weight in Enemy.UseBestSpecialAttack.
	/// </summary>
	public float weight = 1f;

	protected List<SpecialAttackAction> _actions;
	protected int _actionIndex;
	protected SpecialAttackAction _currentAction;
	protected BaseCharacter _owner;
	protected bool _active = false;

	public BaseCharacter GetOwner()
	{
		return _owner;
	}

	public bool CanUse(BaseCharacter character)
	{
		// A running attack cannot be started again until it ends.
		return !_active;
	}

	public void Activate(BaseCharacter owner)
	{
		_owner = owner;
		_active = true;
		// The steps are read on every use; inactive children count, as the attack is driven by its
		// owner and not by the engine.
		_actions = new List<SpecialAttackAction>(GetComponentsInChildren<SpecialAttackAction>(true));
		_currentAction = null;
		SetCurrentAction(0);
		Advance();
	}

	public void Think()
	{
		if (!_active)
		{
			return;
		}
		if (_currentAction != null && !_currentAction.IsComplete())
		{
			_currentAction.Think();
		}
		Advance();
	}

	/// <summary>
	/// Ends the attack at once: the current step is skipped and completed, the steps not yet
	/// started are only skipped, then onComplete fires.
	/// </summary>
	public void Skip()
	{
		if (!_active)
		{
			return;
		}
		for (int i = _actionIndex; i < _actions.Count; ++i)
		{
			SpecialAttackAction action = _actions[i];
			if (action == _currentAction)
			{
				if (!action.IsComplete())
				{
					action.Skip();
					// Completed here because most steps do not complete themselves on Skip.
					if (!action.IsComplete())
					{
						action.Complete();
					}
				}
			}
			else
			{
				action.DoSkip(this);
			}
		}
		_actionIndex = _actions.Count;
		_currentAction = null;
		Finish();
	}

	/// <summary>
	/// Called by the owner when it drops the attack; a step still running is completed so it can
	/// clean up. onComplete does not fire.
	/// </summary>
	public void Deactivate()
	{
		if (_currentAction != null && !_currentAction.IsComplete())
		{
			_currentAction.Complete();
		}
		_currentAction = null;
		_active = false;
	}

	protected void SetCurrentAction(int action_index)
	{
		_actionIndex = action_index;
		_currentAction = null;
		if (_actionIndex >= 0 && _actionIndex < _actions.Count)
		{
			_currentAction = _actions[_actionIndex];
			_currentAction.DoActivate(this);
		}
	}

	/// <summary>
	/// Moves past every finished step, starting the next in the same frame, and ends the attack
	/// after the last one.
	/// </summary>
	protected void Advance()
	{
		while (_active && _currentAction != null && _currentAction.IsComplete())
		{
			SetCurrentAction(_actionIndex + 1);
		}
		if (_active && _currentAction == null)
		{
			Finish();
		}
	}

	protected void Finish()
	{
		_active = false;
		if (onComplete != null)
		{
			onComplete();
		}
	}
}

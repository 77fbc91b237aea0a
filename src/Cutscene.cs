/*
 * Runs a list of CutsceneAction components in order. The actions come from the children of
 * cutsceneActionContainers, or from this object's children, and the list is cached on first use.
 * Play starts at index 0. Each call to Think moves past actions that are complete or set not to
 * wait, and returns true once the index passes the end. Initialize resets the flag list, which
 * actions add to when they complete and which CA_WaitForFlag checks. It must run before either
 * happens.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cutscene : MonoBehaviour {

	protected List<CutsceneAction> _actions;
	protected int _actionIndex;
	protected CutsceneAction _currentAction;
	public delegate void Callback();
	public Callback onComplete;
	protected List<string> _flags;
	public bool skippable = true;
    public List<GameObject> cutsceneActionContainers;

	public List<CutsceneAction> GetActions()
	{
		if( _actions == null )
		{
			_actions = new List<CutsceneAction>();

			// An empty container list falls back to this object's own children.
			if (cutsceneActionContainers.Count == 0)
			{
				_actions.AddRange(GetComponentsInChildren<CutsceneAction>());
			}
			else
			{
				foreach (GameObject obj in cutsceneActionContainers)
				{
					_actions.AddRange(obj.GetComponentsInChildren<CutsceneAction>());
				}
			}
		}

		return _actions;
	}

	public void Awake()
	{
		foreach (CutsceneAction action in GetActions())
		{
			// Actions start disabled so Unity does not call their Update before the cutscene
			// activates them.
			action.enabled = false;
		}
	}

	public void Initialize()
	{
		GetActions();
		_actionIndex = 0;
		_currentAction = null;
		_flags = new List<string>();
	}

	public void Play()
	{
		Globals.GetInstance().GetPlayer().SetDesiredMovement(Vector3.zero, false, false);
		foreach (CutsceneAction action in GetActions())
		{
			action.enabled = false;
		}
		SetCurrentAction(0);
	}

	public void SetCurrentAction(int action_index)
	{
		CutsceneAction action = null;
		_actionIndex = action_index;
		// An index outside the list leaves action null, which clears _currentAction.
		if (_actionIndex < GetActions().Count && _actionIndex >= 0)
		{
			action = GetActions()[_actionIndex];
		}

		// Activation happens only when the action changes, so calling again with the current index
		// does not activate it again.
		if (_currentAction != action)
		{
			if (_currentAction != null)
			{
				_currentAction = null;
			}
			_currentAction = action;
			if (_currentAction != null)
			{
				_currentAction.enabled = true;
				_currentAction.DoActivate(this);
			}
		}
	}

	public void Skip()
	{
		// _actions is read directly, as filled by GetActions in Awake. Actions that were never
		// started are activated first, so their Skip runs on set-up state, and then each one is
		// completed.
		foreach (CutsceneAction action in _actions)
		{
			if (action.IsComplete())
			{
				continue;
			}
			if (!action.enabled)
			{
				action.DoActivate(this);
			}
			action.Skip();
			action.Complete();
		}
		// Setting the index to the count makes the next Think return true.
		_actionIndex = GetActions().Count;
		_currentAction = null;
	}

	public bool Think()
	{
		if (GetActions().Count == 0)
		{
			return true;
		}
		bool keepGoing = true;
		while (keepGoing)
		{
			keepGoing = false;
			if (_actionIndex >= GetActions().Count)
			{
				return true;
			}
			if (_currentAction != null)
			{
				// A non-waiting action lets the loop move on in the same call. For actions A (no
				// wait), B (no wait) and C (wait), Play starts A, then one Think starts B, then C,
				// and stops at C.
				if (_currentAction.IsComplete() || !_currentAction.waitForCompletion)
				{
					SetCurrentAction(_actionIndex + 1);
					keepGoing = true;
				}
			}
		}
		return false;
	}

	public void OnComplete()
	{
		if (onComplete != null)
		{
			onComplete();
		}
	}

	public void AddFlag(string flag)
	{
		// Duplicate flags are ignored.
		if (!_flags.Contains(flag))
		{
			_flags.Add(flag);
		}
	}

	public bool HasFlag(string flag)
	{
		return _flags.Contains(flag);
	}
}

/*
 * Base for cutscene steps. DoActivate stores the running cutscene and clears completion before the
 * overridable Activate, so an action can be played again. Complete runs Deactivate, adds
 * flagOnCompletion to the cutscene's flags, marks the action done and disables it so Unity stops
 * calling Update.
 */
using UnityEngine;

public class CutsceneAction :  MonoBehaviour
{
	private bool _isComplete = false;
	protected Cutscene _context;
	public bool waitForCompletion = true;
	public string flagOnCompletion = string.Empty;

	public void DoActivate(Cutscene context)
	{
		_isComplete = false;
		_context = context;
		Activate();
	}

	public virtual void Activate(){}

	public virtual void Update(){}

	/// <summary>
	/// Cutscene.Skip calls Complete after Skip, so overrides need not do so.
	/// </summary>
	public virtual void Skip(){}

	public virtual bool IsComplete()
	{
		return _isComplete;
	}

	public virtual void Deactivate(){}

	public void Complete()
	{
		Deactivate();
		if (flagOnCompletion != string.Empty)
		{
			_context.AddFlag(flagOnCompletion);
		}
		_isComplete = true;
		this.enabled = false;
	}
}

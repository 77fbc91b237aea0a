// Stand-in for PlayMaker (PlayMakerFSM, global namespace), not the real library: a component holding one state machine, run from a template's transition table.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	protected Fsm _fsm = new Fsm();
	protected FsmTemplate _fsmTemplate;

	public Fsm Fsm
	{
		get
		{
			return _fsm;
		}
	}

	public FsmTemplate FsmTemplate
	{
		get
		{
			return _fsmTemplate;
		}
	}

	/// <summary>
	/// Replaces the state machine with a copy of the template's (its own copy of the variables),
	/// started in the template's start state. A null template leaves an empty machine.
	/// </summary>
	public void SetFsmTemplate(FsmTemplate template)
	{
		_fsmTemplate = template;
		if (template == null || template.fsm == null)
		{
			_fsm = new Fsm();
			return;
		}
		_fsm = new Fsm(template.fsm);
		_fsm.Start();
	}

	public void SendEvent(string eventName)
	{
		_fsm.Event(eventName);
	}

	void OnEnable()
	{
		if (_fsm.RestartOnEnable && _fsm.Initialized)
		{
			_fsm.Start();
		}
	}
}

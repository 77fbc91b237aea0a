// Stand-in for PlayMaker (HutongGames.PlayMaker), not the real library: the state machine, its states and a plain transition table (state -> event -> next state).
using System;
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
	[Serializable]
	public class FsmTransition
	{
		public string EventName;
		public string ToState;
	}

	[Serializable]
	public class FsmState
	{
		public string Name;
		public List<FsmTransition> Transitions = new List<FsmTransition>();

		// States run no actions here, so there is nothing to clean up on exit.
		public void OnExit()
		{
		}
	}

	[Serializable]
	public class Fsm
	{
		// The start state comes first.
		public List<FsmState> States = new List<FsmState>();
		public FsmVariables Variables = new FsmVariables();
		public bool RestartOnEnable = true;

		protected FsmState _activeState;
		protected bool _initialized;

		public Fsm()
		{
		}

		// A copy for one FSM component: states shared, variables copied.
		public Fsm(Fsm source)
		{
			States = source.States;
			Variables = new FsmVariables(source.Variables);
			RestartOnEnable = source.RestartOnEnable;
		}

		public FsmState ActiveState
		{
			get
			{
				return _activeState;
			}
		}

		public string ActiveStateName
		{
			get
			{
				return (_activeState != null) ? _activeState.Name : null;
			}
		}

		public string StartState
		{
			get
			{
				return (States.Count > 0) ? States[0].Name : null;
			}
		}

		public bool Initialized
		{
			get
			{
				return _initialized;
			}
		}

		internal void Start()
		{
			_initialized = true;
			_activeState = (States.Count > 0) ? States[0] : null;
		}

		// Moves to the next state when the active state has a transition for the event.
		internal void Event(string eventName)
		{
			if (_activeState == null)
			{
				return;
			}
			foreach (FsmTransition transition in _activeState.Transitions)
			{
				if (transition.EventName == eventName)
				{
					FsmState next = States.Find(s => s.Name == transition.ToState);
					if (next != null)
					{
						_activeState.OnExit();
						_activeState = next;
					}
					return;
				}
			}
		}
	}
}

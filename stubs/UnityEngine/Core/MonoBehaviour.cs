// Stand-in for the Unity engine (not Unity): script components, with coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool _awoken;
		internal bool _started;
		internal bool _onEnableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return Coroutines.Start(this, routine);
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null)
			{
				routine.Stop();
			}
		}

		public void StopAllCoroutines()
		{
			Coroutines.StopAll(this);
		}

		// Calls the named method after the given seconds of scaled time.
		public void Invoke(string methodName, float time)
		{
			EngineHost._invokes.Add(new EngineHost.PendingInvoke(this, methodName, Time.time + time));
		}
	}
}

// Stand-in for the Unity engine (not Unity): coroutines and what they can wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour _owner;
		internal IEnumerator _routine;
		internal bool _done;
		// What the coroutine waits on now.
		internal object _wait;
		internal int _waitFrame;
		internal float _waitUntil;

		internal void Stop()
		{
			_done = true;
		}
	}

	internal static class Coroutines
	{
		internal static List<Coroutine> _running = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine();
			c._owner = owner;
			c._routine = routine;
			if (routine == null || owner._destroyed || !owner.gameObject.activeInHierarchy)
			{
				if (routine != null)
				{
					Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				}
				c._done = true;
				return c;
			}
			_running.Add(c);
			// As in Unity, the routine runs at once up to its first yield.
			Step(c);
			return c;
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			for (int i = 0; i < _running.Count; i++)
			{
				if ((object)_running[i]._owner == owner)
				{
					_running[i]._done = true;
				}
			}
		}

		internal static void StopAllOn(GameObject go)
		{
			for (int i = 0; i < _running.Count; i++)
			{
				if ((object)_running[i]._owner._gameObject == go)
				{
					_running[i]._done = true;
				}
			}
		}

		private static void Step(Coroutine c)
		{
			bool more;
			try
			{
				more = c._routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (c._done)
			{
				return;
			}
			if (!more)
			{
				c._done = true;
				// A coroutine waiting on this one goes on at once, as in Unity.
				for (int i = 0; i < _running.Count; i++)
				{
					Coroutine waiting = _running[i];
					if (!waiting._done && (object)waiting._wait == c)
					{
						waiting._wait = null;
						Step(waiting);
					}
				}
				return;
			}
			object wait = c._routine.Current;
			if (wait is IEnumerator)
			{
				wait = Start(c._owner, (IEnumerator)wait);
			}
			c._wait = wait;
			c._waitFrame = Time.frameCount;
			if (wait is WaitForSeconds)
			{
				c._waitUntil = Time.time + ((WaitForSeconds)wait)._seconds;
			}
		}

		// Resumes the coroutines whose wait is over for the given phase: WaitForFixedUpdate
		// after FixedUpdate, WaitForEndOfFrame at the end of the frame, the rest after Update.
		internal static void Resume(Type phase)
		{
			List<Coroutine> running = new List<Coroutine>(_running);
			for (int i = 0; i < running.Count; i++)
			{
				Coroutine c = running[i];
				if (c._done || c._owner._destroyed)
				{
					c._done = true;
					continue;
				}
				object wait = c._wait;
				bool ready;
				if (phase == typeof(WaitForFixedUpdate) || phase == typeof(WaitForEndOfFrame))
				{
					ready = wait != null && wait.GetType() == phase;
				}
				else if (wait is WaitForFixedUpdate || wait is WaitForEndOfFrame)
				{
					ready = false;
				}
				else if (wait is Coroutine)
				{
					ready = ((Coroutine)wait)._done;
				}
				else if (wait is WaitForSeconds)
				{
					ready = c._waitFrame < Time.frameCount && Time.time >= c._waitUntil;
				}
				else
				{
					ready = c._waitFrame < Time.frameCount;
				}
				if (ready)
				{
					Step(c);
				}
			}
			_running.RemoveAll(IsDone);
		}

		private static bool IsDone(Coroutine c)
		{
			return c._done;
		}
	}
}

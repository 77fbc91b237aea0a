// Stand-in for HOTween (Holoville.HOTween), not the real library: the static tween calls and the hidden runner that steps the tweens each frame.
using System.Collections.Generic;
using UnityEngine;

namespace Holoville.HOTween
{
	public enum EaseType
	{
		Linear,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInCubic
	}

	public enum UpdateType
	{
		Update,
		TimeScaleIndependentUpdate
	}

	/// <summary>
	/// Static entry points. The same class is the hidden runner component: one object, kept across
	/// level loads, steps every tween in its Update.
	/// </summary>
	public class HOTween : MonoBehaviour
	{
		protected static HOTween _runner;
		protected static List<Tweener> _tweens = new List<Tweener>();

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			if (_runner == null)
			{
				// A new runner (the first, or after the host destroyed every object) starts with no tweens.
				_tweens.Clear();
				GameObject runner_object = new GameObject("HOTween");
				Object.DontDestroyOnLoad(runner_object);
				_runner = runner_object.AddComponent<HOTween>();
			}

			Tweener tweener = new Tweener(p_target, p_duration, p_parms);
			_tweens.Add(tweener);
			return tweener;
		}

		/// <summary>
		/// Kills every tween of the target without completing it; returns how many were killed.
		/// </summary>
		public static int Kill(object p_target)
		{
			int count = 0;
			foreach (Tweener tweener in _tweens.ToArray())
			{
				if (tweener.target == p_target)
				{
					tweener.Kill();
					count++;
				}
			}
			return count;
		}

		internal static void Remove(Tweener tweener)
		{
			_tweens.Remove(tweener);
		}

		void Update()
		{
			// A copy, because completion callbacks may start or kill tweens.
			foreach (Tweener tweener in _tweens.ToArray())
			{
				if (tweener.IsKilled())
				{
					continue;
				}
				tweener.Step(tweener.updateType == UpdateType.TimeScaleIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime);
			}
		}
	}
}

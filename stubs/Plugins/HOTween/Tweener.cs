// Stand-in for HOTween (Holoville.HOTween), not the real library: one tween, which moves named fields or properties of its target, eased.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Holoville.HOTween
{
	public class Tweener
	{
		protected class TweenedMember
		{
			public string name;
			public FieldInfo field;
			public PropertyInfo property;
			public Type type;
			public object startValue;
			public object endValue;
		}

		protected object _target;
		protected float _duration;
		protected float _elapsed;
		protected bool _started;
		protected bool _killed;
		protected TweenParms _parms;
		protected List<TweenedMember> _members = new List<TweenedMember>();

		internal UpdateType updateType;

		public object target
		{
			get
			{
				return _target;
			}
		}

		internal Tweener(object p_target, float p_duration, TweenParms p_parms)
		{
			_target = p_target;
			_duration = p_duration;
			_parms = p_parms;
			updateType = p_parms.updateType;
		}

		internal bool IsKilled()
		{
			return _killed;
		}

		/// <summary>
		/// Jumps to the end values and calls OnComplete.
		/// </summary>
		public void Complete()
		{
			if (_killed)
			{
				return;
			}
			if (!_started)
			{
				Startup();
			}
			Apply(1f);
			Finish();
		}

		public void Kill()
		{
			_killed = true;
			HOTween.Remove(this);
		}

		internal void Step(float deltaTime)
		{
			// A tween whose Unity target was destroyed dies quietly.
			if (_target is UnityEngine.Object && (UnityEngine.Object)_target == null)
			{
				Kill();
				return;
			}

			_elapsed += deltaTime;
			if (_elapsed < _parms.delay)
			{
				return;
			}
			if (!_started)
			{
				Startup();
			}

			float t = (_duration > 0f) ? Mathf.Clamp01((_elapsed - _parms.delay) / _duration) : 1f;
			Apply(Ease(_parms.easeType, t));
			if (t >= 1f)
			{
				Finish();
			}
		}

		// Start values are read when the tween starts (after its delay), as HOTween does.
		protected void Startup()
		{
			_started = true;
			Type target_type = _target.GetType();
			foreach (TweenParms.PropData prop in _parms.props)
			{
				TweenedMember member = new TweenedMember();
				member.name = prop.name;
				member.property = target_type.GetProperty(prop.name, BindingFlags.Public | BindingFlags.Instance);
				if (member.property != null && member.property.CanRead && member.property.CanWrite)
				{
					member.type = member.property.PropertyType;
					member.startValue = member.property.GetValue(_target, null);
				}
				else
				{
					member.property = null;
					member.field = target_type.GetField(prop.name, BindingFlags.Public | BindingFlags.Instance);
					if (member.field == null)
					{
						Debug.LogWarning("HOTween: " + target_type.Name + " has no public field or property \"" + prop.name + "\"");
						continue;
					}
					member.type = member.field.FieldType;
					member.startValue = member.field.GetValue(_target);
				}
				member.endValue = (prop.endValue is IConvertible && member.type.IsPrimitive) ? Convert.ChangeType(prop.endValue, member.type) : prop.endValue;
				_members.Add(member);
			}
		}

		protected void Apply(float e)
		{
			foreach (TweenedMember member in _members)
			{
				object value = Interpolate(member.startValue, member.endValue, e);
				if (member.property != null)
				{
					member.property.SetValue(_target, value, null);
				}
				else
				{
					member.field.SetValue(_target, value);
				}
			}
		}

		protected void Finish()
		{
			Kill();
			if (_parms.onComplete != null)
			{
				_parms.onComplete();
			}
		}

		/// <summary>
		/// Only float, Vector3, Color and Quaternion values are blended in this stub. HOTween also
		/// tweens types such as int, Vector2, Vector4 and Rect, which here jump to the end value
		/// when the tween ends.
		/// </summary>
		protected static object Interpolate(object from, object to, float e)
		{
			if (from is float)
			{
				return (float)from + ((float)to - (float)from) * e;
			}
			if (from is Vector3)
			{
				return (Vector3)from + ((Vector3)to - (Vector3)from) * e;
			}
			if (from is Color)
			{
				return (Color)from + ((Color)to - (Color)from) * e;
			}
			if (from is Quaternion)
			{
				return Quaternion.Slerp((Quaternion)from, (Quaternion)to, e);
			}
			// Anything else snaps to the end value when the tween ends.
			return (e >= 1f) ? to : from;
		}

		protected static float Ease(EaseType ease, float t)
		{
			switch (ease)
			{
				case EaseType.EaseInQuad:
					return t * t;
				case EaseType.EaseOutQuad:
					return t * (2f - t);
				case EaseType.EaseInOutQuad:
					return (t < 0.5f) ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				case EaseType.EaseInCubic:
					return t * t * t;
				default:
					return t;
			}
		}
	}
}

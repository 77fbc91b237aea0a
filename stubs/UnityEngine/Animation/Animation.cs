// Stand-in for the Unity engine (not Unity): legacy animation, whose states keep and advance their time with the frames and pose nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Clamp = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8
	}

	public enum PlayMode
	{
		StopSameLayer = 0,
		StopAll = 4
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate = 0,
		BasedOnRenderers = 1
	}

	public class AnimationClip : Object
	{
		// Seconds; a blank placeholder clip has none.
		public float length;
		public WrapMode wrapMode = WrapMode.Default;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float time;
		public float speed = 1f;
		public float weight;
		public int layer;
		public WrapMode wrapMode = WrapMode.Default;
		protected Animation _animation;
		protected bool _enabled;

		public AnimationState(Animation animation, AnimationClip clip, string name)
		{
			_animation = animation;
			this.clip = clip;
			this.name = name;
			if (clip != null)
			{
				wrapMode = clip.wrapMode;
			}
		}

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				if (value)
				{
					_animation.Track();
				}
			}
		}

		public float length
		{
			get { return clip == null ? 0f : clip.length; }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public float normalizedSpeed
		{
			get { return length > 0f ? speed / length : 0f; }
			set { speed = value * length; }
		}

		public void Stop()
		{
			_enabled = false;
			weight = 0f;
			time = 0f;
		}

		// Moves the time on; a clip that plays once stops at its end and rewinds, as in Unity.
		public void Advance(float deltaTime)
		{
			time += deltaTime * speed;
			if (time < length)
			{
				return;
			}
			if (wrapMode == WrapMode.ClampForever)
			{
				time = length;
			}
			else if (wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong)
			{
				Stop();
			}
		}
	}

	public class Animation : Behaviour
	{
		protected static List<Animation> _playing = new List<Animation>();

		// The default clip and the clips a prefab gives this component.
		public AnimationClip clip;
		public AnimationClip[] animations = new AnimationClip[0];
		public AnimationCullingType cullingType = AnimationCullingType.BasedOnRenderers;
		// The clips added with AddClip and their names: kept like the clips above, so a copy has them too.
		protected List<AnimationClip> _addedClips = new List<AnimationClip>();
		protected List<string> _addedNames = new List<string>();
		[System.NonSerialized] protected List<AnimationState> _states;
		[System.NonSerialized] protected List<AnimationState> _queued = new List<AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState state in GetStates())
				{
					if (state.name == name)
					{
						return state;
					}
				}
				return null;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState state in GetStates())
				{
					if (state.enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}

		public bool Play()
		{
			return clip != null && Play(clip.name);
		}

		public bool Play(string animation)
		{
			return Play(animation, PlayMode.StopSameLayer);
		}

		public bool Play(string animation, PlayMode mode)
		{
			AnimationState target = this[animation];
			if (target == null)
			{
				return false;
			}
			foreach (AnimationState state in GetStates())
			{
				if (state != target && (mode == PlayMode.StopAll || state.layer == target.layer))
				{
					state.Stop();
				}
			}
			target.enabled = true;
			target.weight = 1f;
			return true;
		}

		// Fades are not drawn, so a cross-fade switches at once.
		public void CrossFade(string animation)
		{
			Play(animation);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		// Plays once the other states of its layer have stopped (at once if none is playing).
		public AnimationState CrossFadeQueued(string animation)
		{
			// Unlike Unity, which queues a new copy of the named state and returns that copy, this
			// stub queues and returns the named state itself.
			AnimationState state = this[animation];
			if (state != null)
			{
				_queued.Add(state);
				Track();
				PlayQueued();
			}
			return state;
		}

		public void Blend(string animation, float targetWeight)
		{
			Blend(animation, targetWeight, 0.3f);
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = this[animation];
			if (state != null)
			{
				// Unlike Unity, which moves the weight toward the target over fadeLength seconds,
				// this stub ignores fadeLength and sets the weight at once.
				state.enabled = true;
				state.weight = targetWeight;
			}
		}

		public void Stop()
		{
			_queued.Clear();
			foreach (AnimationState state in GetStates())
			{
				state.Stop();
			}
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.Stop();
			}
		}

		public void Rewind()
		{
			foreach (AnimationState state in GetStates())
			{
				state.time = 0f;
			}
		}

		public void Rewind(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.time = 0f;
			}
		}

		// Nothing is posed.
		public void Sample()
		{
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			RemoveClip(newName);
			_addedClips.Add(clip);
			_addedNames.Add(newName);
			GetStates().Add(new AnimationState(this, clip, newName));
		}

		public void RemoveClip(string clipName)
		{
			AnimationState state = this[clipName];
			if (state != null)
			{
				_states.Remove(state);
			}
			int added = _addedNames.IndexOf(clipName);
			if (added >= 0)
			{
				_addedClips.RemoveAt(added);
				_addedNames.RemoveAt(added);
			}
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = this[name];
			return state == null ? null : state.clip;
		}

		// The states are made from the clips on first use (a copy made by Instantiate makes its own).
		protected List<AnimationState> GetStates()
		{
			if (_states == null)
			{
				_states = new List<AnimationState>();
				foreach (AnimationClip animationClip in animations)
				{
					if (animationClip != null)
					{
						_states.Add(new AnimationState(this, animationClip, animationClip.name));
					}
				}
				if (clip != null && this[clip.name] == null)
				{
					_states.Add(new AnimationState(this, clip, clip.name));
				}
				for (int i = 0; i < _addedClips.Count; i++)
				{
					if (_addedClips[i] != null && this[_addedNames[i]] == null)
					{
						_states.Add(new AnimationState(this, _addedClips[i], _addedNames[i]));
					}
				}
			}
			return _states;
		}

		protected void PlayQueued()
		{
			foreach (AnimationState queued in _queued.ToArray())
			{
				bool othersPlaying = false;
				foreach (AnimationState state in GetStates())
				{
					if (state != queued && state.enabled && state.layer == queued.layer)
					{
						othersPlaying = true;
					}
				}
				if (!othersPlaying)
				{
					_queued.Remove(queued);
					Play(queued.name);
				}
			}
		}

		internal void Track()
		{
			if (!_playing.Contains(this))
			{
				_playing.Add(this);
			}
		}

		// Run by EngineHost at the end of each frame: the enabled states of active animations move on.
		internal static void AdvanceAll(float deltaTime)
		{
			for (int i = _playing.Count - 1; i >= 0; i--)
			{
				Animation animation = _playing[i];
				if (animation == null || (!animation.isPlaying && animation._queued.Count == 0))
				{
					_playing.RemoveAt(i);
					continue;
				}
				if (!animation.enabled || !animation.gameObject.activeInHierarchy)
				{
					continue;
				}
				foreach (AnimationState state in animation.GetStates().ToArray())
				{
					if (state.enabled)
					{
						state.Advance(deltaTime);
					}
				}
				animation.PlayQueued();
			}
		}

		internal static void ResetAll()
		{
			_playing.Clear();
		}
	}
}

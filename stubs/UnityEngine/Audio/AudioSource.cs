// Stand-in for the Unity engine (not Unity): audio sources and clips, which keep their state and play silence.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1,
		Custom = 2
	}

	public enum AudioSourceCurveType
	{
		CustomRolloff = 0,
		SpatialBlend = 1,
		ReverbZoneMix = 2,
		Spread = 3
	}

	public enum AudioType
	{
		UNKNOWN = 0,
		OGGVORBIS = 14,
		WAV = 20
	}

	public class AudioClip : Object
	{
		// Seconds of sound; a blank placeholder clip has none.
		public float length;
		public int frequency = 44100;

		// The data is blank, so there is nothing to load.
		public bool LoadAudioData()
		{
			return true;
		}
	}

	public class AudioListener : Behaviour
	{
		public static bool pause;
	}

	public class AudioSource : Behaviour
	{
		protected static List<AudioSource> _playing = new List<AudioSource>();

		public AudioClip clip;
		public bool playOnAwake = true;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		// Seconds into the clip.
		public float time;
		public float panStereo;
		public float spatialBlend;
		public float reverbZoneMix = 1f;
		public Audio.AudioMixerGroup outputAudioMixerGroup;
		public int priority = 128;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
		public float dopplerLevel = 1f;
		public float spread;
		public bool ignoreListenerPause;
		protected Dictionary<AudioSourceCurveType, AnimationCurve> _curves = new Dictionary<AudioSourceCurveType, AnimationCurve>();
		[System.NonSerialized] protected bool _isPlaying;
		[System.NonSerialized] protected bool _isPaused;

		// True from Play until the clip's length has passed (or Stop), while not paused.
		public bool isPlaying
		{
			get { return _isPlaying && !_isPaused; }
		}

		public int timeSamples
		{
			get { return clip == null ? 0 : (int)(time * clip.frequency); }
			set { time = clip == null ? 0f : (float)value / clip.frequency; }
		}

		// Unity plays a source with playOnAwake when it is enabled on an active object; the core calls this then.
		internal void OnEnable()
		{
			if (playOnAwake)
			{
				Play();
			}
		}

		public void Play()
		{
			if (clip == null)
			{
				return;
			}
			if (_isPlaying)
			{
				time = 0f;
			}
			_isPlaying = true;
			_isPaused = false;
			if (!_playing.Contains(this))
			{
				_playing.Add(this);
			}
		}

		public void Stop()
		{
			_isPlaying = false;
			_isPaused = false;
			time = 0f;
		}

		public void Pause()
		{
			_isPaused = true;
		}

		public void UnPause()
		{
			_isPaused = false;
		}

		public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
		{
			_curves[type] = curve;
		}

		// The output is silence.
		public void GetOutputData(float[] samples, int channel)
		{
			System.Array.Clear(samples, 0, samples.Length);
		}

		// Run by EngineHost at the end of each frame with the real (unscaled) time that passed.
		internal static void AdvanceAll(float deltaTime)
		{
			for (int i = _playing.Count - 1; i >= 0; i--)
			{
				AudioSource source = _playing[i];
				if (source == null)
				{
					_playing.RemoveAt(i);
					continue;
				}
				// As in Unity, a disabled or inactive source stops, and so does one whose clip was taken away.
				if (!source.enabled || !source.gameObject.activeInHierarchy || source.clip == null)
				{
					source.Stop();
				}
				if (!source._isPlaying)
				{
					_playing.RemoveAt(i);
					continue;
				}
				if (source._isPaused || (AudioListener.pause && !source.ignoreListenerPause))
				{
					continue;
				}
				source.time += deltaTime * Mathf.Abs(source.pitch);
				if (source.time >= source.clip.length)
				{
					if (source.loop && source.clip.length > 0f)
					{
						source.time %= source.clip.length;
					}
					else
					{
						source.Stop();
						_playing.RemoveAt(i);
					}
				}
			}
		}

		internal static void ResetAll()
		{
			_playing.Clear();
			AudioListener.pause = false;
		}
	}
}

/*
 * Plays animation sound events by name, loading clips from Resources under "Sounds/". A sound goes
 * to the first registered source whose key is a substring of its name, and to targetAudioSource
 * otherwise. Playback is skipped when no camera renders this object's layer.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimationEventHandler : MonoBehaviour
{
    public AudioSource targetAudioSource;

    /// <summary>
    /// Maps a substring key to an audio source. It is created on the first AddSource call and stays
    /// null until then.
    /// </summary>
    protected Dictionary<string, AudioSource> _sources;

    public void AddSource(string path, AudioSource audiosource)
    {
        if (_sources == null)
        {
            _sources = new Dictionary<string, AudioSource>();
        }
        // Registering the same key again replaces the earlier source.
        _sources[path] = audiosource;
    }

    /// <summary>
    /// For example, with key "step" registered, "footstep_grass" loads Sounds/footstep_grass on
    /// that source. When several keys match, dictionary enumeration order decides the winner.
    /// </summary>
    public void PlaySound(string sound_name)
    {
        if (!IsVisible())
        {
            return;
        }

        if (_sources != null)
        {
            foreach (string prefix in _sources.Keys)
            {
                if (sound_name.Contains(prefix))
                {
                    AudioSource source = _sources[prefix];
                    source.clip = Resources.Load("Sounds/" + sound_name) as AudioClip;
                    source.volume = 1;
                    source.Play();
                    return;
                }
            }
        }
        targetAudioSource.volume = 1;
        targetAudioSource.clip = Resources.Load("Sounds/" + sound_name) as AudioClip;
        targetAudioSource.Play();
    }

    /// <summary>
    /// Checks only layer culling, not the view frustum: on layer 8, the test is cullingMask &amp;
    /// 256, and any camera including that layer counts.
    /// </summary>
    public bool IsVisible()
    {
        foreach (Camera camera in Camera.allCameras)
        {
            if (camera == null) { continue; }

            if ((camera.cullingMask & (1 << gameObject.layer)) != 0) // bitwise and with layermask
            {
                return true;
            }
        }
        return false;
    }
}

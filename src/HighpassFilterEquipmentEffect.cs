/*
 * Adds a high-pass filter with the configured cutoff and resonance to an audio source's object and
 * returns it.
 */
using UnityEngine;

public class HighpassFilterEquipmentEffect : BaseEquipmentAudioEffect
{
    public int cutoffFrequency;
    public float resonance;

    public override Component Apply(AudioSource destination)
    {
        AudioHighPassFilter filter = destination.gameObject.AddComponent<AudioHighPassFilter>();
        // The integer cutoff is widened to the filter's float property.
        filter.cutoffFrequency = cutoffFrequency;
        filter.highpassResonanceQ = resonance;
        return filter;
    }
}

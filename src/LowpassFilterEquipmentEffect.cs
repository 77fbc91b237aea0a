/*
 * Adds a low-pass filter with the configured cutoff and resonance to an audio source's object and
 * returns it.
 */
using UnityEngine;

public class LowpassFilterEquipmentEffect : BaseEquipmentAudioEffect
{
    public int cutoffFrequency;
    public float resonance;

    public override Component Apply(AudioSource destination)
    {
        AudioLowPassFilter filter = destination.gameObject.AddComponent<AudioLowPassFilter>();
        // The integer cutoff is widened to the filter's float property.
        filter.cutoffFrequency = cutoffFrequency;
        filter.lowpassResonanceQ = resonance;
        return filter;
    }
}

/*
 * Adds a chorus filter to an audio source's object with the configured mix, delay, rate and depth
 * values, and returns it.
 */
using UnityEngine;

public class ChorusFilterEquipmentEffect : BaseEquipmentAudioEffect
{
    public float dryMix;
    public float wetMix1;
    public float wetMix2;
    public float wetMix3;
    public float delay;
    public float rate;
    public float depth;

    public override Component Apply(AudioSource destination)
    {
        // The filter goes on the GameObject that holds destination, which is where Unity applies
        // audio filters to that source.
        AudioChorusFilter filter = destination.gameObject.AddComponent<AudioChorusFilter>();
        filter.dryMix = dryMix;
        filter.wetMix1 = wetMix1;
        filter.wetMix2 = wetMix2;
        filter.wetMix3 = wetMix3;
        filter.delay = delay;
        filter.rate = rate;
        filter.depth = depth;
        return filter;
    }
}

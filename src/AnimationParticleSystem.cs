/*
 * Plays a particle system chosen by GameObject name from this object's hierarchy, typically called
 * from animation events.
 */
using UnityEngine;

public class AnimationParticleSystem : MonoBehaviour
{
    public ParticleSystem system;

    public void Play(string name)
    {
        // The search covers this object and its active children only, and plays the first exact
        // name match.
        foreach(ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
        {
            if (system.gameObject.name == name)
            {
                system.Play();
                break;
            }
        }
    }
}

/*
 * Base for equipment effects that add a component to an audio source's object. The default adds
 * nothing and returns null.
 */
using UnityEngine;

public class BaseEquipmentAudioEffect : MonoBehaviour
{
    public virtual Component Apply(AudioSource destination)
    {
        return null;
    }
}

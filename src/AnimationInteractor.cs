/*
 * A one-button interactable that plays a legacy Animation clip and an optional use sound. Unless
 * repeatable is set, it stops offering interaction after its first use.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class AnimationInteractor : MonoBehaviour, Interactable
{
    /// <summary>
    /// Set on the first interaction and never cleared here, so it is what locks a non-repeatable
    /// object.
    /// </summary>
    protected bool _animated;

	/// <summary>
	/// The attribute keeps values serialized under the old field name "animation".
	/// </summary>
	[FormerlySerializedAs("animation")] public Animation animationTarget;
    public AnimationClip clip;
    public AudioClip useSound;
    public bool repeatable;
    public string objectName = "Door";

    public virtual string GetInteractText(Player player)
    {
        return "Use\n" + objectName;
    }

    public virtual bool IsInteractable(Player player)
    {
        if (repeatable == false && _animated == true)
        {
            return false;
        }

        return true;
    }

    public void OnInteract(Player player)
    {
        _animated = true;
        // The sound plays only when a clip is set and an AudioSource is on this same object.
        if (useSound != null && gameObject.GetComponent<AudioSource>() != null)
        {
            AudioSource source = gameObject.GetComponent<AudioSource>();
            source.clip = useSound;
            source.Play();
        }

        // An interaction during playback does not restart the clip, though it still plays the
        // sound and marks the object as used.
        if (animationTarget.isPlaying == false)
        {
            // Rewinding first makes each play start at the clip's beginning.
            animationTarget.Rewind(clip.name);
            animationTarget.Play(clip.name);
        }
    }

    public void OnTarget(Player player) { }
}

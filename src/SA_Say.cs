using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Has the owner speak either from a clip list or by topic, then completes.
/// </summary>
public class SA_Say : SpecialAttackAction
{
    public bool nonImportant;
	public string topic = string.Empty;
    public List<AudioClip> clips;
    protected AudioClip _clip;

    public override void Activate()
    {
        // A non-important line is dropped whenever the voice source is already playing, so it
        // never interrupts other speech.
        if (nonImportant && _context.GetOwner().voiceAudioSource.isPlaying)
		{
			Complete();
            return;
        }


        // A non-empty clip list takes precedence; the topic is used only when the list is empty.
        if (this.clips.Count > 0)
			_context.GetOwner().Say(this.clips, 0, null);
		else
			_context.GetOwner().Say(this.topic);
        Complete();
    }
}

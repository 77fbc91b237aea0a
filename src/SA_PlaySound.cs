using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays one randomly picked clip on the owner's weapon audio source, replacing whatever clip that
/// source held, and completes.
/// </summary>
public class SA_PlaySound : SpecialAttackAction
{
    public List<AudioClip> clips;
	
	public override void Activate()
	{
		AudioClip clip = Util.GetRandom(this.clips);
		this._context.GetOwner().weaponAudioSource.clip = clip;
		this._context.GetOwner().weaponAudioSource.Play();
		Complete();
	}
}

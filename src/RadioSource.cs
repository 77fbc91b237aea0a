/*
 * Mirrors the global radio on a local AudioSource. When activated it registers with the radio, and
 * on each update it copies the radio's current clip and sample position so it plays in step.
 * Enabling and disabling the component drive activation, and deactivation or destruction
 * unregisters it.
 */
using UnityEngine;

/// <summary>
/// A musical audio source associated with the station's global radio.
/// </summary>

public class RadioSource : MusicSource
{
	protected Radio _radio;

	protected override void _Activate() {
		if ( _radio == null ) {
			_radio = Globals.GetInstance().radio;
		}
		_radio.RegisterSource( this );
	}

	public virtual void OnDestroy() {
		if ( _radio != null ) {
			_radio.UnregisterSource( this );
			_radio = null;
		}
	}

	protected override void _Deactivate() {
		base.Deactivate();
		if ( _radio != null ) {
			_radio.UnregisterSource( this );
			_radio = null;
		}
	}

	protected override void _UpdateMusic() {
		if ( _radio != null ) {
			GetComponent<AudioSource>().clip = _radio.clip;
			GetComponent<AudioSource>().timeSamples = _radio.songTime;
			GetComponent<AudioSource>().loop = false;
			GetComponent<AudioSource>().Play();
		}
	}

	public void OnDisable() {
		if ( _activated ) {
			Deactivate();
		}
	}

	public void OnEnable() {
		if ( _activated == false ) {
			Activate();
		}
	}
}

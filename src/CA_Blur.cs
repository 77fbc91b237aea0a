/*
 * Fades the main camera's radial blur from its current strength to target over duration. Any
 * HOTween tween on the blur is killed first so it does not keep changing the value.
 */
using UnityEngine;

using Holoville.HOTween;

public class CA_Blur : CutsceneAction {
	public float target;
	public float duration = 0.25f;

	protected float _age;

	protected RadialBlur _radialBlur;
	protected float _startAmount;

	public override void Activate() {
		this._age = 0.0f;

		this._radialBlur = Globals.GetInstance().GetMainCamera().radialBlur;
		HOTween.Kill(this._radialBlur);
		this._startAmount = this._radialBlur.blurStrength;
	}

	public override void Update() {
		if (Globals.GetInstance().GetWorldPaused()) {
			return;
		}
	
		// Paused frames return early, so the fade waits while the world is paused.
		this._age += RealTime.deltaTime;
		
		// A zero duration snaps straight to target and avoids dividing by zero. For example,
		// duration 0.25 at age 0.1 lands 40% of the way.
		if (this.duration == 0 || this._age >= this.duration) {
			this._radialBlur.blurStrength = this.target;
			this.Complete();
		} else {
			this._radialBlur.blurStrength = Mathf.Lerp(this._startAmount, this.target, this._age / this.duration);
		}
	}
	
	public override void Skip() {
		HOTween.Kill(this._radialBlur);
		this._radialBlur.blurStrength = this.target;
		this.Complete();
	}
}

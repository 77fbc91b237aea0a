/*
 * Scales projectile speed over its life by a curve sampled at age over lifeTime, keeping the
 * direction.
 */
using UnityEngine;

public class VariableProjectileVelocity : ProjectileVelocity {
	public AnimationCurve curve;

	protected float _age;
	public float lifeTime = 1.0f;

	public override void FixedUpdate () {
		// A zero velocity has no direction to scale, so nothing is applied.
		if (_velocity == Vector3.zero) {
			return;
		}

		if (_age < lifeTime) {
			_age += Time.deltaTime;
			if (_age > lifeTime) {
				_age = lifeTime;
			}
		}

		Vector3 oldVel = _velocity;
		_velocity = _velocity.normalized*velocity.magnitude*curve.Evaluate(_age/lifeTime);
		base.FixedUpdate();
		// Restores the unscaled value so the scaling does not compound across steps.
		_velocity = oldVel;
	}
}

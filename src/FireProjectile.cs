/*
 * Spawns a projectile prefab and links it to this fire source. It starts at the weapon point, or
 * short of it if geometry lies between the shoot origin and the weapon point. It is then aimed at
 * whatever the shoot ray hits, with a speed evaluated from velocityExpression. Weapon class and
 * damage expression come from the prefab's primary damage effect.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class FireProjectile : FireBase {
	public WeaponProjectile projectilePrefab;

	public string velocityExpression;
		
	protected override void _HandleFire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "") {
		base._HandleFire(owner, shoot_direction, muzzle_override);

		owner.IgnoreRays(true);
		
		GameObject bulletObject = (GameObject)GameObject.Instantiate(projectilePrefab.gameObject);
		WeaponProjectile projectile = bulletObject.GetComponent<WeaponProjectile>();
		projectile.Initialize(this);
		
		RaycastHit hitInfo;
		Vector3 shootOrigin = _owner.GetShootOrigin();
		Vector3 weaponPoint = _owner.GetWeaponPoint();

		Vector3 offset = weaponPoint-shootOrigin;

		projectile.transform.position = shootOrigin;

		Vector3 target;

		// The aim point is found from the shoot origin, so the projectile heads where the shooter
		// aims even though it starts elsewhere.
		if (Physics.Raycast(shootOrigin, shoot_direction.normalized, out hitInfo, bulletRange, (int)Globals.GetInstance().bulletLayerMask)) {
			target = hitInfo.point;
		} else {
			target = shootOrigin + shoot_direction.normalized*bulletRange;
		}

		// The body sits at the shoot origin here, so the sweep runs toward the weapon point; if
		// blocked, it stops 0.01 short, clamped at zero, instead of starting inside geometry.
		if (projectile.GetComponent<Rigidbody>().SweepTest(offset.normalized, out hitInfo, offset.magnitude)) {
			projectile.transform.position = shootOrigin + offset.normalized*Mathf.Max(0.0f, hitInfo.distance-0.01f);
		} else {
			projectile.transform.position = weaponPoint;
		}

		// The direction is recomputed from the final start position so the projectile still
		// reaches the target.
		shoot_direction = (target-projectile.transform.position).normalized;

		ContextTagQuery ctq = new ContextTagQuery();
		ctq.Add(owner.GetTags());
		// The speed expression is evaluated with the owner's tags as context.
		float params_ = BaseEntity.EvaluateParam(velocityExpression, GetOwner(), ctq, ParamEvalMode.Normal);

		projectile.SetVelocity(shoot_direction*params_);
		projectile.transform.transform.rotation = Quaternion.LookRotation(shoot_direction, Vector3.up);
		
		projectile.BroadcastMessage("OnLaunch", SendMessageOptions.DontRequireReceiver);

		owner.IgnoreRays(false);
	}

	public override WeaponClass GetWeaponClass() {
		return projectilePrefab.primaryDamageEffect.weaponClass;
	}

	public override string GetDamageExpression() { return projectilePrefab.primaryDamageEffect.damageExpression; }
}

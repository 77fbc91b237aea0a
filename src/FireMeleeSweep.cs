/*
 * Performs a melee swing as a fan of raycasts spread horizontally around the aim direction. From
 * everything struck it picks one hit: characters rank above Entity-layer colliders, which rank
 * above anything else. Among equal ranks, the ray nearest the centre wins. That single hit gets
 * damage, a sound and a view kick, and the tracer, whiz sound and vibration follow. The rays are
 * cast between the owner's IgnoreRays(true) and IgnoreRays(false) calls.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class FireMeleeSweep : FireBase {
	public VibrationTemplate hitVibration;

	public string damageExpression = "0";
	public string forceExpression = "0";
	public float arc = 30.0f;
	public int divisions = 5;

	public string hitViewEffect = "Melee Hit";

	public override WeaponClass GetWeaponClass() {
		return weaponClass;
	}

	public override string GetDamageExpression() { return damageExpression; }
	
	protected override void _HandleFire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "") {
		base._HandleFire(owner, shoot_direction, muzzle_override);

		RaycastHit hitInfo;
		Vector3 tracer_start = owner.GetWeaponPoint();

		bool hit = false;
		
		Vector3 shootOrigin = _owner.GetShootOrigin();
		
		Vector3 target = shootOrigin + shoot_direction*bulletRange;
		
		owner.IgnoreRays(true);
		int bestHit = 0; // 0 = none, 1 = entity, 2 = character
		
		// Starts at the full arc, which no ray angle reaches (the largest is arc/2), so the first
		// hit always wins.
		float bestDivision = arc;
		
		WeaponHit weaponHit = new WeaponHit();
		for (int i = 0; i < divisions; i++) {
			float amount = 0.0f;
			if (divisions > 1) {
				// Angles spread evenly from -arc/2 to +arc/2: arc 30 with 5 divisions gives -15,
				// -7.5, 0, 7.5, 15; with one division only the centre ray is cast.
				amount = -arc / 2.0f + i * (arc / (divisions - 1));
			}
			// Rotates about the world up axis, so the fan spreads in yaw only.
			Vector3 newShootDirection = (Quaternion.Euler(0, amount, 0) * (shoot_direction));
			if (Physics.Raycast(shootOrigin, newShootDirection, out hitInfo, bulletRange, (int)Globals.GetInstance().bulletLayerMask)) {
				BaseCharacter character = BaseCharacter.GetCharacterFromCollider(hitInfo.collider);
				int shotHit = 0;
				if (character != null) {
					shotHit = 2;
				} else if (LayerMask.LayerToName(hitInfo.collider.gameObject.layer) == "Entity") {
					shotHit = 1;
				}
				// A same-rank hit further from centre becomes -1, which can never replace the
				// current best; a same-rank hit at equal or smaller angle still replaces it.
				if (shotHit == bestHit && Mathf.Abs(amount) > bestDivision) {
					shotHit = -1;
				}
				if (shotHit >= bestHit) {
					weaponHit.collider = hitInfo.collider;
					weaponHit.point = hitInfo.point;
					weaponHit.normal = hitInfo.normal;
					
					target = hitInfo.point;
					
					bestHit = shotHit;
					bestDivision = Mathf.Abs(amount);
				}

				// Set for any ray that hits; weaponHit is always filled by then because the first
				// hit always wins.
				hit = true;
			}
		}
		owner.IgnoreRays(false);
		
		if (hit) {
			// Damage is processed once per swing, for the chosen hit only.
			Weapon.ProcessHit(this, GetWeaponClass(), GetDamageExpression(), forceExpression, shoot_direction, weaponHit, owner, string.Empty, conditionEffects, this);
			GameSound sound = GameSound.PlaySound(hitSounds.GetRandom<AudioClip>());
			if (sound != null) {
				sound.RandomizePitch(0.3f);
				sound.transform.position = weaponHit.point;
			}
			if (hitViewEffect != null && owner is Player) {
				(owner as Player).viewEffect.Kick(hitViewEffect);
			}
		}
		
		if (GetWeaponClass().tracer != null) {
			GameObject tracer = PoolManager.GetInstance().InstantiateFromPool(GetWeaponClass().tracer.gameObject) as GameObject;
			Tracer t = tracer.GetComponent<Tracer>();
			t.Initialize(tracer_start, target);
		}
		
		if (GetWeaponClass().bulletWhizzes.Count > 0) {
			// The whiz plays at the point on the weapon-to-target line nearest the listener, when
			// that point is within 5 units.
			Vector3 p = Util.ClosestPointOnLine(tracer_start, target, Globals.GetInstance().GetAudioListener().transform.position);
			if ((p-Globals.GetInstance().GetAudioListener().transform.position).magnitude <= 5)  {
				GameSound sound = GameSound.PlaySound(GetWeaponClass().bulletWhizzes[UnityEngine.Random.Range(0, GetWeaponClass().bulletWhizzes.Count)]) as GameSound;
				sound.transform.position = p;
				sound.GetComponent<AudioSource>().minDistance = 3;
				sound.RandomizePitch(0.75f, 1.25f);
				sound.SetPriority(200);
			}
		}

		if (hit && GetOwner() is Player && hitVibration != null) {
			hitVibration.Apply(1.0f);
		}
	}
}

/*
 * Fires a hit-scan shot that passes through several targets. It gathers every hit along the ray,
 * sorts them nearest first and applies damage and a hit sound to each until the penetration count
 * runs out. Each character is damaged once, even if several of its colliders are struck. The
 * tracer ends at the last processed hit when the count runs out, otherwise at full range. A whiz
 * plays when the listener is close to the shot line.
 */
using UnityEngine;
using System.Collections.Generic;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class FirePenetratingHitScan : FireBase {
	/// <summary>
	/// Zero means no limit, because the counter is decremented only when positive; with 2,
	/// processing stops after the second counted hit.
	/// </summary>
	public int numberOfPenetrations = 0;
	
	public string damageExpression = "0";
	public string forceExpression = "0";

	public override WeaponClass GetWeaponClass() {
		return weaponClass;
	}

	public override string GetDamageExpression() { return damageExpression; }
	
	public class RaycastDistanceComparison
	{
		protected Vector3 _source;

		public RaycastDistanceComparison(Vector3 source)
		{
			_source = source;
		}

		/// <summary>
		/// Orders hits by squared distance from the source, which sorts the same as true distance
		/// without square roots.
		/// </summary>
		public int Compare(RaycastHit a, RaycastHit b)
		{
			Vector3 offset = a.point-_source;
			float aDist = offset.sqrMagnitude;
			float bDist = (b.point-_source).sqrMagnitude;
			return aDist.CompareTo(bDist);
		}
	}

	protected override void _HandleFire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "") {
		base._HandleFire(owner, shoot_direction, muzzle_override);

		Vector3 shootOrigin = _owner.GetShootOrigin();
		Vector3 tracer_start = owner.GetWeaponPoint();
		Vector3 target = shootOrigin + shoot_direction*bulletRange;

		owner.IgnoreRays(true);

		List<BaseCharacter> hitCharacters = new List<BaseCharacter>();
		List<Collider> hitColliders = new List<Collider>();

		List<RaycastHit> hits = new List<RaycastHit>(Physics.RaycastAll(shootOrigin, shoot_direction, bulletRange, (int)Globals.GetInstance().bulletLayerMask));
		RaycastDistanceComparison comparison = new RaycastDistanceComparison(shootOrigin);
		// The results of RaycastAll are not ordered by distance, so they are sorted before
		// penetration is counted.
		hits.Sort(comparison.Compare);

		int curPenetrations = numberOfPenetrations;

		foreach (RaycastHit hitInfo in hits) {
			BaseCharacter character = BaseCharacter.GetCharacterFromCollider(hitInfo.collider);
			if (character != null) {
				// Skips later colliders of an already damaged character; such skips do not use up
				// a penetration.
				if (hitCharacters.Contains(character)) {
					continue;
				}

				hitCharacters.Add(character);
			} else {
				hitColliders.Add(hitInfo.collider);
			}
			
			WeaponHit weaponHit = new WeaponHit();
			weaponHit.collider = hitInfo.collider;
			weaponHit.point = hitInfo.point;
			weaponHit.normal = hitInfo.normal;

			Weapon.ProcessHit(this, GetWeaponClass(), GetDamageExpression(), forceExpression, shoot_direction, weaponHit, owner, string.Empty, conditionEffects, this);

			GameSound sound = GameSound.PlaySound(hitSounds.GetRandom<AudioClip>());
			if (sound != null) {
				sound.RandomizePitch(0.3f);
				sound.transform.position = hitInfo.point;
			}

			if (curPenetrations > 0) {
				curPenetrations--;
				// The tracer is shortened to this hit only when the count runs out; otherwise the
				// target stays at full range.
				if (curPenetrations == 0) {
					target = hitInfo.point;
					break;
				}
			}
		}
		owner.IgnoreRays(false);

		if (GetWeaponClass().tracer != null) {
			GameObject tracer = PoolManager.GetInstance().InstantiateFromPool(GetWeaponClass().tracer.gameObject) as GameObject;
			Tracer t = tracer.GetComponent<Tracer>();
			t.Initialize(tracer_start, target);
		}

		if (GetWeaponClass().bulletWhizzes.Count > 0) {
			Vector3 p = Util.ClosestPointOnLine(shootOrigin, target, Camera.main.transform.position);
			// Only plays when the nearest point on the shot line is within 5 units of the audio
			// listener, and is placed at that point.
			if ((p-Globals.GetInstance().GetAudioListener().transform.position).magnitude <= 5)  {
				GameSound sound = GameSound.PlaySound(GetWeaponClass().bulletWhizzes[UnityEngine.Random.Range(0,GetWeaponClass().bulletWhizzes.Count)], p) as GameSound;
				sound.GetComponent<AudioSource>().minDistance = 3;
				sound.RandomizePitch(0.75f, 1.25f);
				sound.SetPriority(200);
			}
		}
	}
}

/*
 * Fires instant rays that can ricochet. Each shot casts up to bounces rays, spending bulletRange
 * across them, and each hit reflects the direction off the surface and processes damage and a hit
 * sound. Every segment draws a tracer and may play a bullet whiz near the listener. A miss or
 * exhausted range ends the loop, and a player owner gets hit vibration once any segment connects.
 */
using System;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class FireHitScan : FireBase
{
	public VibrationTemplate hitVibration;

	public string damageExpression = "0";
    public override WeaponClass GetWeaponClass()
    {
        return weaponClass;
    }

    public override string GetDamageExpression()
    {
        return damageExpression;
    }
    public string forceExpression = "0";

	// for laser ricochet techniques
	public int bounces = 1;

	protected override void _HandleFire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "")
	{
		base._HandleFire(owner, shoot_direction, muzzle_override);

		RaycastHit hit;

		// start point of the tracer
		Vector3 origin = owner.GetWeaponPoint();

		// variables for ricochets
		float max_distance = bulletRange;
		bool hit_something = false;

		// Rays start at the shoot origin while tracers start at the weapon point; after a hit,
		// both continue from the hit point.
		Vector3 weapon_point = _owner.GetShootOrigin();

		for(int i = 0; i < bounces; ++i)
		{
			// early out if we go past
			if(max_distance <= 0f)
				break;
 
			// The context name identifies the bounce: rebounds_0 for the direct ray and rebounds_1
			// for the first ricochet.
			string default_context = "rebounds_" + i;
			Vector3 end = weapon_point + shoot_direction * max_distance;

			// IgnoreRays is switched on only around this raycast and off right after it.
			owner.IgnoreRays(true);
			bool hit_target = Physics.Raycast(weapon_point, shoot_direction, out hit, max_distance, (int)Globals.GetInstance().bulletLayerMask);
			owner.IgnoreRays(false);

			if(hit_target)
			{
				hit_something = true;

				WeaponHit weapon_hit = new WeaponHit();
				weapon_hit.collider = hit.collider;
				weapon_hit.point = hit.point;
				weapon_hit.normal = hit.normal;
                Weapon.ProcessHit(this, GetWeaponClass(), GetDamageExpression(), forceExpression, shoot_direction, 
                    weapon_hit, owner, default_context, conditionEffects, this, null);

				end = hit.point;
				// Remaining range shrinks by each hit's distance: a range of 100 with a hit at 30
				// leaves 70 for the ricochet.
				max_distance -= hit.distance;

				// Starting 0.001 off the surface along the normal keeps the next ray from hitting
				// the same surface at distance zero.
				weapon_point = hit.point + hit.normal * 0.001f;

				// indirect fire
				shoot_direction = Vector3.Reflect(shoot_direction, hit.normal);

				GameSound sound = GameSound.PlaySound(Util.GetRandom<AudioClip>(hitSounds));
				if(sound != null)
				{
					sound.RandomizePitch(0.3f);
					sound.transform.position = hit.point;
				}
			}
			else
			{
				// we've missed so break out
				max_distance = 0f;
			}

            // tracers
            if(GetWeaponClass().tracer != null)
            {
			    // The tracer spans from this segment's start to its end, which is the hit point or
			    // the full remaining range; GetWeaponClass must be non-null here.
			    GameObject t = PoolManager.GetInstance().InstantiateFromPool(GetWeaponClass().tracer.gameObject);

			    Tracer tracer = t.GetComponent<Tracer>();
			    tracer.Initialize(origin, end);
            }

			if(GetWeaponClass().bulletWhizzes.Count > 0)
			{
				// A whiz plays only when the segment passes within 5 units of the audio listener,
				// at the closest point on the segment.
				Vector3 bullet_point = Util.ClosestPointOnLine(origin, end, Globals.GetInstance().GetAudioListener().transform.position);
				if((bullet_point - Globals.GetInstance().GetAudioListener().transform.position).magnitude <= 5f)
				{
					GameSound sound = GameSound.PlaySound(GetWeaponClass().bulletWhizzes[UnityEngine.Random.Range(0, GetWeaponClass().bulletWhizzes.Count)]);
					sound.transform.position = bullet_point;
					sound.RandomizePitch(0.75f, 1.25f);
					sound.SetPriority(200);
					sound.GetComponent<AudioSource>().minDistance = 3f;
				}
			}

			// The next tracer segment begins where this ray ended.
			origin = weapon_point;
		
		}

		// Applied at most once per shot, after all bounces.
		if(hit_something && GetOwner() is Player && hitVibration != null)
			hitVibration.Apply();
	}
}

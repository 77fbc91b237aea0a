/*
 * Implements a fused explosive and the shared static routine every explosion goes through. Arm
 * starts a countdown, Update runs it down while logic is not paused, and Explode works out who
 * caused the blast, calls CreateExplosion and destroys the object. CreateExplosion spawns effects,
 * gathers entities in range nearest first, keeps only those with a clear ray, and sends each to
 * Weapon.ProcessHit before leaving a decal and noise. The triggering entity follows character
 * morphs through the onMorph event.
 */
using UnityEngine;
using System.Collections.Generic;

public class Explosive : BaseDamageEffect, IKillSource
{
	public float fuse = 0.0f;

	protected float _fuse = 0.0f;
	protected bool _armed = false;

	public AudioClip armSound;
	public GameObject armEffect;
	public ExplosionClass explosionClass;
	public List<BuffAttribute> additionalBuffs;

	protected ArmedEntity _triggeringEntity = null;

	public bool armOnShot = false;
	public string radiusExpression = "0";

	public bool affectOwner = true;

	public virtual void Start()
	{

	}

	public virtual void Awake()
	{
		// armEffect must be assigned; it starts hidden and is shown only while armed.
		armEffect.SetActive(false);
	}

	public virtual void Arm()
	{
		Arm(null);
	}

	public virtual void Arm(ArmedEntity triggering_entity)
	{
		// Arming again while armed does nothing, so repeat triggers do not reset the fuse.
		if (!_armed)
		{
			// Notice danger
			BaseEntity.NoticeDanger(transform.position, 10.0f);

			_armed = true;
			GameSound.PlaySound(armSound, transform.position);

			armEffect.SetActive(true);

			_fuse = fuse;

			if (triggering_entity != null)
				_fuse += (BaseEntity.EvaluateParam("[OBLIT] * 0.1", triggering_entity, triggering_entity.GetContextTagQuery(), ParamEvalMode.Normal));

			_triggeringEntity = triggering_entity;
			// If the character morphs, the handler swaps in the new form so the blast is still
			// credited; Explode removes the handler.
			if (_triggeringEntity is BaseCharacter)
				(_triggeringEntity as BaseCharacter).onMorph += UpdateTriggeringEntity;
		}
	}

	public void OnShot(WeaponHit hit)
	{
		if (armOnShot)
		{
			Arm(hit.source);
		}
	}

	public virtual void Disarm(ArmedEntity triggering_entity)
	{
		if (_armed)
		{
			_armed = false;
			armEffect.SetActive(false);
			_triggeringEntity = null;
		}
	}

	public void Update()
	{
		if (_armed && !Globals.GetInstance().GetLogicPaused())
		{
			// Time is not subtracted while logic is paused, so a pause delays the blast.
			_fuse -= Time.deltaTime;
			if (_fuse <= 0.0f)
			{
				Explode();
			}
		}
	}

	public void Explode()
	{
		WeaponProjectile projectile = GetComponent<WeaponProjectile>();
		FireBase fire_base = null;
		ArmedEntity source = null;

		// Credit goes first to the fire base's owner, then the OwnableRigidbody owner, then
		// whoever armed it.
		if (projectile != null) fire_base = projectile.GetFireBase();
		if (fire_base != null) source = fire_base.GetOwner();

		if (source == null && GetComponent<OwnableRigidbody>() != null)
			source = GetComponent<OwnableRigidbody>().GetOwner();

		if (source == null)
			source = _triggeringEntity;

		CreateExplosion(explosionClass, fire_base, transform.position, damageExpression, radiusExpression, forceExpression, source, contextTags, addedConditionEffects, affectOwner, this, additionalBuffs);

		if (_triggeringEntity is BaseCharacter)
			(_triggeringEntity as BaseCharacter).onMorph -= UpdateTriggeringEntity;

		// Deactivated first because Destroy only takes effect at the end of the frame.
		gameObject.SetActive(false);
		Destroy(gameObject);
	}

	public void UpdateTriggeringEntity(BaseCharacter target)
	{
		_triggeringEntity = target;
	}

	public override string GetKillName(IKillSource victim, bool possessive, bool victim_first)
	{
		return "an explosion";
	}

	public static void CreateExplosion(ExplosionClass explosion_class, FireBase fire_base, Vector3 origin, string damage_expression, string radius_expression, string force_expression, ArmedEntity source, string context_tags = "", List<ConditionEffect> added_conditions = null, bool affect_owner = true, IKillSource kill_source = null, List<BuffAttribute> additional_buffs = null, bool ignore_friends = false)
	{
		// The override weapon stays set only while the radius is evaluated and the overlap
		// gathered, and is unset before hits are processed.
		if (source != null && fire_base != null)
		{
			// Force the source weapon to be set correctly
			source.SetOverrideWeapon(fire_base.GetWeapon(), fire_base);
		}

		List<ConditionEffect> condition_effects = new List<ConditionEffect>();
		if (added_conditions != null)
			condition_effects.AddRange(added_conditions);

		if (explosion_class.conditionEffects != null)
			condition_effects.AddRange(explosion_class.conditionEffects);

		if (explosion_class.explosionPrefab != null)
		{
			GameObject effect = PoolManager.GetInstance().InstantiateFromPool(explosion_class.explosionPrefab);
			Util.InitializeTransform(effect);
			effect.transform.position = origin;
		}

		Dungeon dungeon = Globals.GetInstance().GetDungeon();

		// Vibration fades with camera distance: at 10 units strength is 0.75, and at 40 or beyond
		// it is 0.
		float strength = Mathf.Clamp(1.0f - (origin - Camera.main.transform.position).magnitude / 40.0f, 0.0f, 1.0f);
		if (explosion_class.vibration != null)
		{
			explosion_class.vibration.Apply(strength);
		}

		List<BaseCharacter> hit_entities = new List<BaseCharacter>();
		ContextTagQuery query = new ContextTagQuery();
		if (source != null)
			query.Add(source.GetTags());

		List<string> new_tags = new List<string>(context_tags.Split(','));
		new_tags.AddRange(explosion_class.contextTags.Split(','));

		query.Add(new_tags);

		Vector3 explosion_origin = origin + Vector3.up * 0.01f;

		// The radius is the [EXPLOSION_RADIUS] parameter plus the given expression, evaluated with
		// the merged source and explosion tags and any extra buffs.
		float explosion_radius = BaseEntity.EvaluateParam("[EXPLOSION_RADIUS] + " + radius_expression, source, query, ParamEvalMode.Normal, null, additional_buffs);

		WeaponHit hit = new WeaponHit();

		// With affectOwner false the source ignores rays during the scan so its own colliders
		// cannot be hit; this is undone after the loop.
		if (!affect_owner && source != null)
			source.IgnoreRays(true);

		List<Collider> col_list = new List<Collider>(Physics.OverlapSphere(explosion_origin, explosion_radius, Globals.GetInstance().entitiesLayerMask));
		// sort by distance
		col_list.Sort(delegate (Collider a, Collider b)
			{
				return (a.transform.position - explosion_origin).sqrMagnitude.CompareTo(
					(b.transform.position - explosion_origin).sqrMagnitude);
			});

		if (source != null && fire_base != null)
		{
			source.UnsetOverrideWeapon();
		}

		foreach (Collider c in col_list)
		{
			if (c == null)
				continue;

			Vector3 dir = (c.transform.position - explosion_origin).normalized;

			RaycastHit rch;
			if (Physics.Raycast(explosion_origin, dir, out rch, explosion_radius, Globals.GetInstance().bulletLayerMask))
			{
				// A collider counts only if the ray's first hit is that collider, so anything in
				// between shields it.
				if (rch.collider != c)
					continue;

				hit.normal = rch.normal;
				hit.point = rch.point;
				hit.collider = rch.collider;
				BaseCharacter he = BaseCharacter.GetCharacterFromCollider(rch.collider);

				// Each character is hit once; colliders with no character are never filtered as
				// duplicates.
				if (he != null && hit_entities.Contains(he))
					continue;

				hit_entities.Add(he);

				// Friends are already recorded in hit_entities, so their other colliders are
				// skipped as well.
				if (ignore_friends && source != null && he != null && source.IsFriend(he))
					continue;

				context_tags += ",ignore_limb_multiplier,not_sneakable";
				if (kill_source == null && source != null)
					kill_source = source;
				Weapon.ProcessHit(fire_base, explosion_class.weaponClass, damage_expression, force_expression, dir, hit, source, context_tags, condition_effects, kill_source, additional_buffs);
			}
		}

		if (!affect_owner && source != null)
			source.IgnoreRays(false);

		RaycastHit results;
		// A decal is placed only on a surface within 2 units below the origin not tagged "No
		// Decal", lifted slightly off it and turned to lie flat.
		if (explosion_class.explosionDecal != null  && Physics.Raycast(origin, Vector3.down, out results, 2, Globals.GetInstance().orbitLayerMask) && results.collider.tag != "No Decal")
		{
			GameObject fx = PoolManager.GetInstance().InstantiateFromPool(explosion_class.explosionDecal);
			fx.transform.position = results.point + results.normal * 0.01f;
			fx.transform.rotation = Quaternion.LookRotation(results.normal);
			fx.transform.Rotate(90.0f, 0.0f, 0.0f, Space.Self);
		}

		BaseEntity.MakeNoise(origin, explosion_class.noiseRadius);
	}
}

/*
 * Runs the shared firing sequence for weapon fire modes: fire sounds, spread, shot count, muzzle
 * selection, muzzle flash, combat noise, shell casing and vibration, all around a per-shot hook
 * that subclasses override. Fire(Weapon, ...) records the weapon and its owner and then calls
 * Fire(ArmedEntity, ...). That call marks this object as the weapon's override fire base and
 * clears the mark at the end. Spread and shot count come from global expressions evaluated against
 * the owner's context tags, and _HandleFire runs once per shot with a jittered direction. A
 * separate delay countdown is started with BeginDelay and polled each frame with CheckDelay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using MoonSharp.Interpreter;

/// <summary>
/// Exposes the type to MoonSharp scripts; members marked MoonSharpHidden stay invisible to scripts.
/// </summary>
[MoonSharpUserData]
public class FireBase : MonoBehaviour, IKillSource 
{
	public string muzzleName = "Muzzle";
	public string ejectName = "Shell Eject";

	public bool animationMatchFireRate = false;

	public WeaponClass weaponClass;

	public VibrationTemplate fireVibration;
	public List<AudioClip> hitSounds;

	public AudioClip distantFireSound;
	public AudioClip fireSound;

	/// <summary>
	/// When true, shots after the first in a consecutive run play no near fire sound.
	/// </summary>
	public bool onlyPlayFirstShot = false;
	public AudioClip triggerUpSound;
	public List<AudioClip> fireSounds;
	public AudioClip delayedFireSound;
	public GameObject shellPrefab;
	public GameObject muzzleFlash;
	public Color muzzleFlashColor = Color.clear;
	public float muzzleFlashRange = 10.0f;
	/// <summary>
	/// Each near and distant fire sound gets its own random pitch from this range.
	/// </summary>
	public FloatRange fireSoundPitch = new FloatRange(0.85f, 1f);

	public enum WeaponVolume
	{
		Quiet,
		Loud,
	}

	public WeaponVolume soundVolume = WeaponVolume.Loud;

	public string fireAnimation = "Fire";
	public int ammoSpendCount = 1;
	public float animationSpeed = 1f;
	
	public string fireViewEffect;

	/// <summary>
	/// Seconds that BeginDelay loads into _currentDelay for CheckDelay to count down.
	/// </summary>
	public float delay = 0f;
	protected float _currentDelay = 0f;

	protected Weapon _weapon;

	/// <summary>
	/// Ray length for hit-scan fire, which FireHitScan spends across its bounces.
	/// </summary>
	public float bulletRange;

    // needed for FX Sounds
    protected ArmedEntity _owner;	

	/// <summary>
	/// Buffs added after the weapon class's own buffs; they are also returned as temporary buffs
	/// when this fire base lacks a weapon or an owner.
	/// </summary>
	public List<BuffAttribute> attributeEffects;
	public List<ConditionEffect> conditionEffects;

    /// <summary>
    /// Lazily created cache from attribute index to whether attributeEffects holds it; entries are
    /// computed on first query and reused, and Unity does not serialize the field.
    /// </summary>
    [System.NonSerialized]
    protected Dictionary<int, bool> _affectsAttribute;	

    [MoonSharpHidden]
    public virtual void Precache()
    {
        if(delayedFireSound != null)
        {
            delayedFireSound.LoadAudioData();
        }
        
        if(fireSound != null)
        {
            fireSound.LoadAudioData();
        }
        
        if(triggerUpSound != null)
        {
            triggerUpSound.LoadAudioData();
        }
        
        foreach(AudioClip clip in fireSounds)
        {
            clip.LoadAudioData();
        }
        
        foreach(AudioClip clip in hitSounds)
		{
			clip.LoadAudioData();
		}

        if(weaponClass != null)
        {
            weaponClass.Precache();
        }
    }

    [MoonSharpHidden]
    public string GetKillName(IKillSource victim, bool possessive, bool victim_first)
    {
		if(_owner != null)
		{
			if(GetWeapon() != null)
			{
				if(possessive)
					return _owner.GetKillName(victim, true, victim_first) + " " + GetWeapon().GetItemName() + "'s";

				return _owner.GetKillName(victim, true, victim_first) + " " + GetWeapon().GetItemName();
			}

			return _owner.GetKillName(victim, possessive, victim_first);
		}

        return string.Empty;
    }

    [MoonSharpHidden]
    public virtual bool AffectsAttribute(int attribute_index) {
		if(GetWeaponClass() != null && GetWeaponClass().AffectsAttribute(attribute_index)) {
			return true;
		}

        if(_affectsAttribute == null)
        {
            _affectsAttribute = new Dictionary<int, bool>();
        }

        // For index 5 with no cached entry, the loop scans attributeEffects; if none matches,
        // false is stored, so later queries for 5 skip the scan.
        bool contains = false;
        if (_affectsAttribute.TryGetValue(attribute_index, out contains) == false)
        {
            contains = false;
            foreach(BuffAttribute buff in attributeEffects)
            {
                if (buff.GetAttributeIndex() == attribute_index)
                {
                    contains = true;
                    break;
                }
            }
            _affectsAttribute[attribute_index] = contains;
        }

        return contains;
    }

    [MoonSharpHidden]
    public virtual void GetAttributeEffects(BuffCalculation calculation, ContextTagQuery tags)
    {
		if(GetWeaponClass() != null)
		{
			GetWeaponClass().GetAttributeEffects(calculation, tags);
		}

        foreach(BuffAttribute attribute in attributeEffects)
        {
            calculation.AddBuffAttribute(attribute);
        }
    }

    [MoonSharpHidden]
	public Weapon GetWeapon()
	{
		return _weapon;
	}

    /// <summary>
    /// Prefers the weapon's current owner and falls back to the owner stored by the last Fire call.
    /// </summary>
    [MoonSharpHidden]
	public ArmedEntity GetOwner()
	{
		if(_weapon != null)
			return _weapon.GetOwner();

		return _owner;
	}

    [MoonSharpHidden]
	protected virtual void _HandleFire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "")
	{
        
	}

    [MoonSharpHidden]
	public void Fire(ArmedEntity owner, Vector3 shoot_direction, string muzzle_override = "")
	{
		// The override stays set for the whole call and is cleared at the end of Fire.
		if(GetWeapon() != null)
		{
			GetWeapon().SetOverrideFireBase(this);
		}

		// owner must be non-null, since its tags, audio sources and positions are all used below.
		_owner = owner;
		// These tags feed the spread, shot-count and noise-radius expressions, with the weapon
		// class's contextTags added on top.
		ContextTagQuery tags = _owner.GetContextTagQuery();

		if(GetWeaponClass() != null)
		{
			tags.Add(GetWeaponClass().contextTags);
		}

		AudioClip sound_to_play = null;
		if(fireSounds.Count > 0)
		{
			if(_weapon != null)
			{
				// With a weapon, sounds cycle by consecutive shot count: with 3 clips, shots 0, 1,
				// 2 and 3 play clips 0, 1, 2 and 0.
				sound_to_play = fireSounds[_weapon.GetConsecutiveShots() % fireSounds.Count];
			}
			else
			{
				// random sound when fired manually (no associated weapon)
				sound_to_play = Util.GetRandom<AudioClip>(fireSounds);
			}
		}

		// An assigned single fireSound takes precedence over any clip chosen from the fireSounds
		// list.
		if(fireSound != null)
			sound_to_play = fireSound;

		// only the first shot of a burst plays its sound
		if(onlyPlayFirstShot && _weapon != null && _weapon.GetConsecutiveShots() > 0)
		{
			sound_to_play = null;
		}

		// play the projectile fired sound if there is one
		if(sound_to_play != null)
		{
			// Volume comes from soundVolume and is set again before each play on the near source.
			owner.SetWeaponVolume(owner.weaponFireAudioSource, soundVolume);
			owner.weaponAudioSource.loop = false;
			owner.weaponFireAudioSource.clip = sound_to_play;
			owner.weaponFireAudioSource.pitch = fireSoundPitch.GetRandom();
			owner.weaponFireAudioSource.Play();			
		}

		if(distantFireSound != null) {
			// we use distantWeaponFireAudioSource here, so no owner.SetWeaponVolume since we'll just end
			// up overriding the volume each time we play a far away sound
			owner.distantWeaponFireAudioSource.loop = false;
			owner.distantWeaponFireAudioSource.clip = distantFireSound;
			owner.distantWeaponFireAudioSource.pitch = fireSoundPitch.GetRandom();
			owner.distantWeaponFireAudioSource.Play();	
		}

		float spread_factor = 0;
		
		// A negative spread result is clamped to zero on the next line, which means no jitter.
		spread_factor = Globals.GetInstance().weaponSpreadExpression.Evaluate(_owner, tags, ParamEvalMode.Normal, 0f, null, GetTemporaryBuffs());

		spread_factor = Mathf.Max(spread_factor, 0f);

		// The shot count is floored: 2.9 gives 2 shots, and zero or a negative value skips
		// _HandleFire entirely.
		int shots = Mathf.FloorToInt(Globals.GetInstance().shotCountExpression.Evaluate(_owner, tags, ParamEvalMode.Normal, 0f, null, GetTemporaryBuffs()));

		// override muzzle
		if(_owner is BaseCharacter)
		{
			// A non-empty muzzle_override replaces muzzleName, while ejectName is passed either
			// way.
			if(!string.IsNullOrEmpty(muzzle_override))
			{
				(_owner as BaseCharacter).SetMuzzle(muzzle_override, ejectName);
			}
			else
			{
				(_owner as BaseCharacter).SetMuzzle(muzzleName, ejectName);
			}
		}

		// fire all the shots!
		Quaternion q = Quaternion.LookRotation(shoot_direction);

		for(int i = 0; i < shots; ++i)
		{
			// insideUnitCircle scaled by spread_factor / 2 yields angles in degrees within a disk:
			// a spread of 4 puts each shot up to 2 degrees off aim.
			Vector3 direction_offset = UnityEngine.Random.insideUnitCircle * spread_factor / 2f;
			
			// The jitter is applied in the aim rotation's own frame, so it is relative to
			// shoot_direction rather than to world axes.
			Vector3 shoot_dir = (q * Quaternion.Euler(direction_offset.x, direction_offset.y, 0) * Vector3.forward);

			Vector3 origin = _owner.GetShootOrigin();

			_HandleFire(_owner, shoot_dir, muzzle_override);
		}

		if(muzzleFlash != null)
		{
			// The pooled flash is placed at the owner's weapon point and turned to the owner's
			// shoot direction.
			GameObject flash = PoolManager.GetInstance().InstantiateFromPool(muzzleFlash);
			flash.transform.position = _owner.GetWeaponPoint();
			flash.transform.rotation = _owner.GetShootDirection();
		}

		// The noise radius comes from the WEAPON_SOUND_RADIUS expression, evaluated on the same
		// tags and temporary buffs as spread.
		BaseEntity.MakeNoise(GetOwner().transform.position, 
			BaseEntity.EvaluateParam("[WEAPON_SOUND_RADIUS]", GetOwner(), 
            tags, ParamEvalMode.Normal, null, GetTemporaryBuffs()), GetOwner(), BaseEntity.SoundClass.Combat);

        // spawn a shell casing
        if(GetOwner() != null && shellPrefab != null && !GetOwner().IsCulled())
        {
            // The casing spawns only when the owner also exposes an eject origin object.
            GameObject obj = GetOwner().GetShellEjectOrigin();
            if(obj != null)
            {
			    GameObject shell = PoolManager.GetInstance().InstantiateFromPool(shellPrefab, 
				    obj.transform.position, obj.transform.rotation);
            }
        }

        // only the player gets controller vibration
        if(GetOwner() is Player && fireVibration != null) 
            fireVibration.Apply();
            

		// Clears the override set at the start of Fire.
		if(GetWeapon() != null)
		{
			GetWeapon().SetOverrideFireBase(null);
		}
	}

    [MoonSharpHidden]
    public virtual void Fire(Weapon weapon, Vector3 shoot_direction, string muzzle_override = "")
    {
		_weapon = weapon;
		_owner = weapon.GetOwner();

		Fire(_owner, shoot_direction, string.Empty);
    }

    [MoonSharpHidden]
    public void BeginDelay()
    {
        _currentDelay = delay;
    }

    [MoonSharpHidden]
    public void ResetDelay()
    {
        _currentDelay = 0f;
    }

    [MoonSharpHidden]
    public bool CheckDelay()
    {
        if(_currentDelay > 0f)
        {
            _currentDelay -= Time.deltaTime;
        }

        if(_currentDelay <= 0f)
            return true;

        return false;
    }

    [MoonSharpHidden]
	public List<BuffAttribute> GetTemporaryBuffs()
	{
		if(GetWeapon() != null && GetOwner() != null) 
			return null;

		return attributeEffects;
	}

    [MoonSharpHidden]
    public virtual WeaponClass GetWeaponClass()
    {
        return weaponClass;
    }

    [MoonSharpHidden]
    public virtual string GetDamageExpression()
    {
        return "0";
    }
}

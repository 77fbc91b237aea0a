/*
 * Implements an equippable firearm whose firing, charging, reloading and animation blending are
 * driven once per frame by Think(), plus a static routine that resolves what a single hit does.
 * OnTriggerDown/Up and OnSecondaryDown/Up only set flags. Think reads them and calls Fire(), which
 * queues a volley in _shotsToFire and gates it with nextFire. Each queued shot goes through
 * FireShot(), which plays animations and parks the fire base in _pendingFireBase. Think fires that
 * base once its delay elapses and then spends ammo. OnEquip must run before Think, Reload or the
 * stat getters, because they all use _owner; OnUnequip clears that state. ProcessHit turns one hit
 * into damage, force, criticals, condition effects and impact visuals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MoonSharp.Interpreter;

[MoonSharpUserData]
public class Weapon : BaseEquipment, IEvaluateable {

	/// <summary>
	/// CanReload accepts only Normal and EmptyOnly for owners that are not Enemy, so Shotgun falls
	/// through to false in that check.
	/// </summary>
	public enum ReloadStyle {
		Normal,	// Can be reloaded at any point unless magazine is full
		EmptyOnly, // Can only be reloaded when magazine is empty
		Shotgun,
	}

	/// <summary>
	/// Saved form of a weapon's magazine state. The constructor copies currentAmmo and the
	/// ammo-expend timer from a live weapon; DeserializeData writes them back onto a weapon item.
	/// </summary>
	public class WeaponSaveData : EquipmentSaveData {
		public float nextAmmoExpend;
		public int currentAmmo;

		public WeaponSaveData() {}
		public WeaponSaveData(Weapon weapon) : base(weapon) {
			this.currentAmmo = weapon.currentAmmo;
			this.nextAmmoExpend = weapon.nextAmmoExpend;
		}

		public override string itemType {
			get { 
				return "Weapon";
			}
		}

		/// <summary>
		/// Restores the base item data first, then applies the magazine count only when the target
		/// is really a Weapon; any other item type keeps just the base data.
		/// </summary>
		public override void DeserializeData(BaseItem item) {
			base.DeserializeData(item);
			if (!(item is Weapon)) {
				return;	
			}
			var weapon = item as Weapon;
			weapon.currentAmmo = this.currentAmmo;
			// The saved expend timer is not restored. With the timer at 0, NeedsReload depends
			// only on currentAmmo, so a loaded weapon is not treated as mid-reload.
			weapon.nextAmmoExpend = 0f;
		}
	}

	public bool 						onlyFireInRange;
	protected Weapon.ChargeShot 		_currentChargeShot = null; // mode when automatic, we cache the last charge mode
	protected ArmedEntity 				_owner;
	protected BaseSecondaryFire			_secondaryFire;
	protected FireBase 					_overrideFireBase = null;
	protected string 					_muzzleName;

	/// <summary>
	/// Used only for Enemy owners in GetBurstCount. When the max exceeds the minimum, the burst
	/// size is picked between the two, weighted by the enemy's ferocity.
	/// </summary>
	public int 							enemyBurstCount		= 1;
	public int 							enemyBurstCountMax	= 1;
    /// <summary>
    /// Counts shots released since the trigger went down. Think increments it per pending shot, and
    /// it is reset when the trigger is up with no shots queued (after the trigger-up sound) or when
    /// FireShot finds the weapon empty.
    /// </summary>
    protected int 						_consecutiveShots = 0;

    public AudioClip 					lastBulletSound;
	public GameObject 					muzzleFlash;
    /// <summary>
    /// When true, holding the trigger keeps firing volleys. When false, the _fired latch allows one
    /// Fire per trigger press.
    /// </summary>
    public bool 						automatic 			= false;
    public bool							unaimAfterFire;
    /// <summary>
    /// Seconds the secondary fire has been held. Exposed to expressions as the AIM_TIME attribute
    /// through GetAttributeEffects, and zeroed on release or after firing when unaimAfterFire is
    /// set.
    /// </summary>
    protected float						_aimTime			= 0f;
    /// <summary>
    /// Timer period for ammo spending. While nextAmmoExpend is above 0 no magazine ammo is spent
    /// and NeedsReload reports false. With a rate of 0 the timer never moves from 0, so every shot
    /// spends ammo.
    /// </summary>
    public float 						ammoExpendRate 		= 0f;
    protected float 					nextAmmoExpend 		= 0f;

	/// <summary>
	/// Charge stages, read in list order. GetChargeForTime stops at the first stage whose
	/// chargeTime is not yet reached, so later stages are only reachable if times ascend. Think
	/// reads the last entry's chargeTime as the full-charge duration.
	/// </summary>
	public List<Weapon.ChargeShot>		chargeShots;
	/// <summary>
	/// Lazily filled from GetComponent&lt;FireBase&gt;() the first time GetFireBase falls through
	/// to it.
	/// </summary>
	protected FireBase 					_fireBase;
    /// <summary>
    /// When set, this fire base is used for range, damage and description figures instead of
    /// whatever GetFireBase would currently return.
    /// </summary>
    public	FireBase 					primaryFireBase;
    /// <summary>
    /// Fire base of a shot that FireShot started but that has not left the barrel yet. While it is
    /// non-null, Think skips trigger handling and GetFireBase returns it. It is cleared after the
    /// shot fires, by StopShots or by OnUnequip.
    /// </summary>
    protected FireBase 					_pendingFireBase;
    protected BuffAttribute				_aimTimeAttribute;
    /// <summary>
    /// Blend weights from 0 to 1. UpdateAimAnimation gives the secondary pose _secondaryBlend and
    /// the aim pose the remainder (_aimBlend - _secondaryBlend).
    /// </summary>
    protected float						_aimBlend			= 0f;
    protected float						_secondaryBlend		= 0f;
    /// <summary>
    /// Countdown until the active fire/reload/charge pose is blended out. SetActiveAnimationState
    /// sets it, and UpdateAimAnimation decrements it.
    /// </summary>
    protected float						_timeUntilWeaponLowered		= 0f;
    protected AnimationState			_aimAnimationState;
    protected AnimationState			_secondaryAnimationState;
    protected AnimationState			_chargeAnimationState;
    protected AnimationState			_fireAnimationState;
    protected AnimationState			_reloadAnimationState;
    protected AnimationState			_activeAnimationState = null;

    [HideInInspector]
    public float 						nextFire 			= 0f;
    [HideInInspector]
    public float 						nextShot 			= 0f;
	/// <summary>
	/// Shots left in the current volley. Fire sets it to the burst count, and each fired pending
	/// shot decrements it, clamped at 0.
	/// </summary>
	protected int 						_shotsToFire 		= 0;
	protected bool						_triggerDown		= false;
	/// <summary>
	/// Latch that makes a non-automatic weapon fire once per press. It is set on Fire and cleared
	/// when the trigger path sees no valid trigger.
	/// </summary>
	protected bool						_fired				= false;
    protected bool 						_secondaryDown 		= false;
    public 	float 						maxEffectiveDistance;
    public float 						minEffectiveDistance;

    public AudioClip 					emptyFireSound;
    public GameObject 					firstPersonWeaponAnimationPrefab;
    public GameObject					firstPersonWeaponModelPrefab;
    protected GameObject 				_firstPersonWeaponModel;
	protected Animation 				_firstPersonWeaponAnimation;
	/// <summary>
	/// Reload and the player draw clear this. Think sets it back once nextFire has passed, and Fire
	/// also sets it.
	/// </summary>
	protected bool						_allowSighting;

	public GameObject 					weaponModelPrefab;
	public List<Texture> 				replacementTextures;
	public BaseItem 					ammo				= null;
    /// <summary>
    /// Rounds in the magazine, kept between 0 and magazineSize by ModifyAmmo and the spend code. A
    /// magazineSize of 0 means no magazine: NeedsReload is false and each shot draws straight from
    /// the owner's ammo pool.
    /// </summary>
    public int 							currentAmmo 		= 1;
    public int							magazineSize		= 1;
    /// <summary>
    /// Accumulated charge, in seconds scaled by the owner's charge multiplier, compared against
    /// ChargeShot.chargeTime.
    /// </summary>
    protected float						_currentCharge;
    /// <summary>
    /// Charge value captured by Think while a volley's shots are being processed, so it survives
    /// the reset of _currentCharge.
    /// </summary>
    public float 						firedCharge;
	/// <summary>
	/// Prefix for the owner's animation clip names; OnEquip looks up "&lt;suffix&gt; Aim",
	/// "&lt;suffix&gt; Secondary", "&lt;suffix&gt; Charge", "&lt;suffix&gt; Fire" and
	/// "&lt;suffix&gt; Reload".
	/// </summary>
	public string 						characterAnimationSuffix = "Pistol";
	public string 						chargeAnimation = "Charge";
	/// <summary>
	/// Units of the ammo item consumed per magazine round. With 3, a pool of 10 yields floor(10/3)
	/// = 3 rounds.
	/// </summary>
	public int 							ammoConversionRate = 1;
    public ReloadStyle					reloadStyle 		= ReloadStyle.Normal;

	[MoonSharpHidden]
	public float GetBulletRange() {
		return GetPrimaryFireBase().bulletRange;
	}

	[MoonSharpHidden]
	public FireBase GetPrimaryFireBase() {
		if (this.primaryFireBase != null) {
			return this.primaryFireBase;
		}
		return this.GetFireBase();
	}
	
	[MoonSharpHidden]
	public override void Precache() {
		base.Precache();
		foreach (var fire_base in this.GetComponents<FireBase>()) {
			fire_base.Precache();
		}
		if (this.lastBulletSound != null) {
			this.lastBulletSound.LoadAudioData();
		}
		if (this.emptyFireSound != null) {
			this.emptyFireSound.LoadAudioData();
		}
	}

	[MoonSharpHidden]
	public void OnLevelWasLoaded(int level) {
		this.nextFire = 0f;
		this.nextShot = 0f;
		this._shotsToFire = 0;
		this._consecutiveShots = 0;
		this._allowSighting = true;
	}

	[MoonSharpHidden]
	public override GameObject SpawnItemModel() {
		var item_model = base.SpawnItemModel();
		if (item_model != null) {
			return item_model;
		}
		if (this.weaponModelPrefab != null) {
			item_model = new GameObject("Weapon Model");

			ModelCombiner model_combiner = item_model.AddComponent<ModelCombiner>();
			GameObject base_weapon_model = GameObject.Instantiate<GameObject>(this.weaponModelPrefab);
			// Textures are swapped on the freshly instantiated base model before it is handed to
			// the combiner.
			this.ReplaceTextures(new List<SkinnedMeshRenderer>(base_weapon_model.GetComponentsInChildren<SkinnedMeshRenderer>()));
			base_weapon_model.transform.parent = item_model.transform;
			Util.InitializeTransform(base_weapon_model);
			model_combiner.baseModel = base_weapon_model;
			model_combiner.Initialize();

			foreach (var modification in this.GetMods()) {
				WeaponModification weapon_modification = modification as WeaponModification;
				if (weapon_modification != null && 
					weapon_modification.thirdPersonModelPrefab != null) {

					model_combiner.AddModel(weapon_modification.thirdPersonModelPrefab);
				}
			}

			item_model.transform.localScale = Vector3.one * 0.75f;
			return item_model;
		}
		return null;
	}

	[MoonSharpHidden]
	public float GetDrawTime() {
		// Evaluates the [DRAW_TIME] parameter against the owner's context tags, so an owner must
		// be set.
		return BaseEntity.EvaluateParam("[DRAW_TIME]", this._owner, _owner.GetContextTagQuery());
	}

	[MoonSharpHidden]
	public GameObject GetFirstPersonModel() {
		return this._firstPersonWeaponModel;
	}

    [MoonSharpHidden]
    public bool NeedsReload() {
    	if (!Globals.isQuitting && Globals.GetInstance().cutscene.IsActive()) {
    		return false;	
    	}
		if (this.nextAmmoExpend > 0f) {
			return false;	
		}
        if (!Globals.isQuitting && Globals.GetInstance().infiniteAmmo && (this._owner is Player)) {
            return false;
        }
		if (this.magazineSize == 0) {
			return false;
		}
		return this.currentAmmo == 0;
    }

    [MoonSharpHidden]
    public bool AllowSighting() {
    	return this._allowSighting;
    }

    [MoonSharpHidden]
    public void StopCharge() {
    	this._currentCharge = 0f;
    	this._currentChargeShot = null;
    }

    /// <summary>
    /// Adds exactly one ammo tag. "weapon_uses_self_ammo" is chosen when the ammo item is this
    /// weapon itself.
    /// </summary>
    public override void UpdateContextTags() {
    	base.UpdateContextTags();
		if (this.ammo == null) {
			_contextTags.Add("weapon_uses_no_ammo");	// make sure weapon doesn't use ammo
		} else if (this.ammo == this) {
			_contextTags.Add("weapon_uses_self_ammo");	// use weapon as ammo
		} else {
			_contextTags.Add("weapon_uses_ammo");	// use weapon as ammo
		}

    }

    [MoonSharpHidden]
    public virtual void Think() {
    	if (!this._allowSighting && this.nextFire <= Time.time) {
			// This actually goes here because the ai sighting of players might sometimes get disabled briefly (like after they switch firemodes)
			// and if the weapon can't reload, they are trapped in a state where they can't switch to a weapon with ammo
    		// Because of how enemies switch weapons, there's no ability to change the "reload only if one out of clip" style behavior
			// unless we manipulate the values that NeedsReload() uses here (while still preventing them from firing if they don't need to reload)
    		this._allowSighting = true;	
    	}

    	if (this._aimBlend < 1f) {
    		// Aim blend rises at 4 per second: with deltaTime 0.05 it gains 0.2 a frame and
    		// reaches 1 after five frames (0.25 s).
    		this._aimBlend = this._aimBlend + Time.deltaTime / 0.25f;
    		if (this._aimBlend > 1f) {
    			this._aimBlend = 1f;
    		}
    	}
    	this.UpdateAimAnimation();

    	if (this._pendingFireBase == null)
    	{
	    	// Secondary fire gets the held/released state each frame. If its Think returns false,
	    	// charge is dropped and the rest of this frame's firing logic is skipped.
	    	if (this._secondaryFire != null) {
	    		if (this._secondaryDown) {
	    			this._aimTime = this._aimTime + Time.deltaTime;
	    			this._secondaryFire.OnTriggerDown();
	    		} else {
	    			this._aimTime = 0f;
	    			this._secondaryFire.OnTriggerUp();
	    		}
	    		if (!this._secondaryFire.Think()) {
		    		this._currentChargeShot = null;
		    		this._currentCharge = 0f;
	    			return;	
	    		}
	    	}
	        if (this.IsChargeable()) 
	        {
	            // With an empty magazine, charge is discarded and the trigger calls Fire directly;
	            // Fire then schedules an empty click 0.2 s out through FireShot.
	            if (this.NeedsReload()) {
		    		this._currentChargeShot = null;
		    		this._currentCharge = 0f;
	    			if (this._triggerDown && this._owner.CanAttack()) {
	    				// A non-automatic weapon fires only on the first frame of a press; an
	    				// automatic weapon calls Fire every frame, and Fire itself waits for
	    				// nextFire.
	    				if (!this._fired || this.automatic) {
				    		this._fired = true;
	    					this.Fire();
				   		}
				   	} else {
				   		this._fired = false;
				   	}
	            }
	            else
	            {
	                bool charging = false;
	                // Charging needs the trigger held and the fire gate open. Starting from zero
	                // also needs CanAttack, but an existing charge keeps growing regardless.
	                if (this._triggerDown && this.nextFire <= Time.time)
	                {
	                    if ((this._currentCharge == 0f && this._owner.CanAttack()) || this._currentCharge > 0f) {
	                    	// if owner has no primary, it means a special attack is equipped and automatically fires
							if (!(this._owner is BaseCharacter) || (this._owner as BaseCharacter).GetSpecialAttack() == null) {

			                    float charge_speed_mult = 1f;
			                    if (this.IsChargeable() && this.chargeShots[this.chargeShots.Count - 1].chargeTime > 0f) {
			                        // Scales charge animations so they span the full-charge time.
			                        // Example: last stage at 2 s, multiplier 1 gives 1/2 × 1 =
			                        // 0.5, so the clip plays over 2 s.
			                        charge_speed_mult = 1f / this.chargeShots[this.chargeShots.Count - 1].chargeTime * this._owner.GetChargeMultiplier();
			                    }

			                    // Looping charge clips play at normal speed; non-looping ones are
			                    // stretched to the charge time.
			                    if (this._firstPersonWeaponModel != null && this._firstPersonWeaponAnimation[this.chargeAnimation] != null) {
			                    	if (this._firstPersonWeaponAnimation[this.chargeAnimation].clip.wrapMode == WrapMode.Loop) {
			                        	this._firstPersonWeaponAnimation[this.chargeAnimation].speed = 1f;	// Will be reset to 0 after charge update below
			                    	} else {
			                        	this._firstPersonWeaponAnimation[this.chargeAnimation].normalizedSpeed = charge_speed_mult;
			                    	}
				                    this._firstPersonWeaponAnimation.CrossFade(this.chargeAnimation);
			                    }

								if (!this._owner.IsPlayingScriptedAnimation() && this._chargeAnimationState != null) {
							        // The owner's charge clip is rewound and crossfaded on every
							        // charging frame, and it becomes the active state for the
							        // lowering timer.
							        this.GetOwner().GetAnimation().Rewind(this._chargeAnimationState.clip.name);
				                    this._chargeAnimationState.normalizedSpeed = charge_speed_mult;
				                    this.GetOwner().GetAnimation().CrossFade(this._chargeAnimationState.clip.name);
				                    this.SetActiveAnimationState(this._chargeAnimationState);
			                    }

			                    // Charge grows by deltaTime times the owner's charge multiplier,
			                    // so a multiplier of 2 reaches a 1 s stage in 0.5 s.
			                    this._currentCharge = this._currentCharge + Time.deltaTime * this._owner.GetChargeMultiplier();
			                    ChargeShot charge_shot = this.GetChargeForTime(this._currentCharge);
			                    // The stage's charge sound is started only when the stage changes,
			                    // not every frame.
			                    if (charge_shot != this._currentChargeShot) {
			                        this._currentChargeShot = charge_shot;
			                        if (this._currentChargeShot.chargeSound != null) {
				                        this._owner.weaponAudioSource.clip = this._currentChargeShot.chargeSound;
			                            this._owner.weaponAudioSource.loop = this._currentChargeShot.loopSound;
				                        this._owner.weaponAudioSource.Play();
			                        }
			                    }

			                    // On an autoFire stage the shot fires immediately. Automatic
			                    // weapons keep the trigger held and keep charging. Non-automatic
			                    // ones stop the charge sound and force the trigger up, so the
			                    // charge is released on this shot.
			                    if (charge_shot.autoFire) {
				                    if (this.automatic) {
				                    	this._fired = true;
			                		    this.Fire();
			                		} else {
					                    this._owner.weaponAudioSource.loop = false;
					                    this._owner.weaponAudioSource.Stop();
			                		    this._fired = true;
									    this._triggerDown = false;
			                		    this.Fire();	// for non-automatic weapons, release trigger and fire on full charge
				                    }
			                    }
			                    charging = true;
			            	}
		                }
		                // fire on release
	                }

	                // Charge exists but did not grow this frame, typically because the trigger was
	                // released or the gate is closed. A non-automatic weapon fires the charged
	                // shot if no volley is queued. An automatic one fires only after release, and
	                // not when the stage already auto-fired.
	                if (!charging && this._currentCharge > 0f) {
						this.ResetAnimation();
		                if (!this.automatic) {
		                    this._owner.weaponAudioSource.loop = false;
		                    this._owner.weaponAudioSource.Stop();
		                	if (this._shotsToFire == 0) {
		                		this._fired = true;
				                this.Fire();
				            }
		                } else if(!this._triggerDown && this._shotsToFire == 0) {
		           			this._owner.weaponAudioSource.loop = false;
					        this._owner.weaponAudioSource.Stop();
		                	if (!this._currentChargeShot.autoFire) {
			                	this._fired = true;
				            	this.Fire();
			            	}
		                }
		            }
	            }
	        }
	        else if (this._triggerDown && this._owner.CanAttack())
	        {
	        	if (!this._fired || this.automatic) {
		    		this._fired = true;
	            	this.Fire();
	            }
	        }
	        else
	        {
	            this._fired = false;
	        }
	            
	        // The expend timer only counts down while the trigger is held on a weapon with a
	        // positive expend rate.
	        if (this._triggerDown && this.GetFireBase() != null && this.ammoExpendRate > 0f) {
	            nextAmmoExpend -= Time.deltaTime;	
	        }
	        // Once the trigger is up and the volley has finished, the fire base's trigger-up sound
	        // plays a single time and the shot counter resets.
	        if (!this._triggerDown && this._shotsToFire == 0 && this._consecutiveShots > 0) {
	        	// "FireBase" has a "trigger up" sound for last spin through an automatic weapon's clip
	            var fire_base = this.GetFireBase();
	            if (fire_base.triggerUpSound != null) {
                    this._owner.weaponAudioSource.clip = fire_base.triggerUpSound;
                    this._owner.weaponAudioSource.Play();
	            }
	            this._consecutiveShots = 0;
	        }
	        // Shots are released as nextShot allows. A chargeable automatic weapon keeps its
	        // charge so the next volley stays at the same stage; every other weapon's charge is
	        // consumed.
	        if (this._shotsToFire > 0) 
	        {
	            if (this.nextShot <= Time.time) {
	                this.FireShot();
	            }
	            this.firedCharge = this._currentCharge;
	            if (this.IsChargeable() && this.automatic) {
	            	// don't reset
	            } else {
		            this._currentCharge = 0f;
		            this._currentChargeShot = null;
	            }
	        }
	    	else if (!this._triggerDown && this._currentCharge > 0f)
	    	{
	            this._currentCharge = 0f;
	            this._currentChargeShot = null;
				this.ResetAnimation();
	    	}
        }

        // Runs even when a shot is pending, which is when the branch above was skipped. CheckDelay
        // gates the release; the shot then travels along the owner's shoot rotation applied to the
        // forward vector.
        if (this._pendingFireBase != null)
		{
			if (this._pendingFireBase.CheckDelay()) {
				var fire_base = this._pendingFireBase;
	            fire_base.Fire(this, this._owner.GetShootDirection() * Vector3.forward, this._muzzleName);
	            this._shotsToFire--;
	            this._shotsToFire = Mathf.Max(this._shotsToFire, 0);
	            this.nextShot = Time.time + this.GetShotRate();
	            this._owner.MuzzleFlash(fire_base.muzzleFlashRange, fire_base.muzzleFlashColor);
	            // Magazine ammo is spent only when the expend timer has run out and no cutscene is
	            // active; the count is clamped at 0 and the last-bullet sound plays on emptying.
	            if (this.magazineSize > 0) {
		            if (this.nextAmmoExpend <= 0f) {
						if (!Globals.GetInstance().cutscene.IsActive()) {
			                if (fire_base.ammoSpendCount > 0) {
			                    this.currentAmmo = Mathf.Max(0, this.currentAmmo - fire_base.ammoSpendCount);
			                }
			                if (this.currentAmmo == 0 && this.lastBulletSound != null) {
				                this._owner.weaponAudioSource.loop = false;
			                    this._owner.weaponFireAudioSource.clip = this.lastBulletSound;
			                    this._owner.weaponFireAudioSource.Play();
			                }
		                }
		                // Refills the timer by whole periods until it is non-negative. Example:
		                // rate 0.3, timer -0.4 becomes -0.1, then 0.2.
		                while (this.nextAmmoExpend < 0f) {
		                    this.nextAmmoExpend += this.ammoExpendRate;
		                }
		            }
	            } else if (this.ammo != null && fire_base.ammoSpendCount > 0) {
					this._owner.SpendAmmo(this.ammo.GetPrefab(), fire_base.ammoSpendCount);
	            }
	            // The owner's onFire callback runs only for fire bases whose exact type is a
	            // FireBase subclass, not the plain FireBase class.
	            if (fire_base.GetType() != typeof(FireBase) && this._owner.onFire != null) {
	                this._owner.onFire();
	            }
	            // Firing drops aim: the secondary is released and updated at once, an
	            // AimSecondaryFire gets a cooldown of one shot interval, and aim time restarts.
	            if (this.unaimAfterFire) {
	                if (this._secondaryFire != null) {
	                    this._secondaryFire.OnTriggerUp();
	                    this._secondaryFire.Think();
	                    if (this._secondaryFire is AimSecondaryFire) {
	                        (this._secondaryFire as AimSecondaryFire).SetCooldown(this.GetShotRate());
	                    }
	                }
	                this._aimTime = 0f;
	            }
	            // Context tags are rebuilt because ammo and shot state changed, then the pending
	            // slot is cleared so trigger handling resumes next frame.
	            this._owner.ResetContextTags();
	            this._pendingFireBase = null;
	            this._consecutiveShots++;
			}
        }
    }

    [MoonSharpHidden]
    public int GetConsecutiveShots() {
    	return this._consecutiveShots;
    }

    [MoonSharpHidden]
    public void FireShot() {
        if (this.NeedsReload()) {
            this._owner.weaponAudioSource.loop = false;
            this._owner.weaponAudioSource.clip = this.emptyFireSound;
            this._owner.weaponAudioSource.Play();
            this._shotsToFire = 0;
			this._consecutiveShots = 0;
        } 
        else
        {
	        // play animations
	        if (this._owner.GetAnimation() != null) { 
		        var animation = this._owner.GetAnimation();
		        if (animation != null) {
		        	if (!this._owner.IsPlayingScriptedAnimation() && this._fireAnimationState != null) 
		        	{
		                // The fire pose speed comes from the current fire base, and the pose
		                // becomes the active state so it lowers after the clip.
		                this._fireAnimationState.speed = this.GetFireBase().animationSpeed;
		                this.SetActiveAnimationState(this._fireAnimationState);
		                animation.Rewind(this._fireAnimationState.clip.name);
		                animation.Play(this._fireAnimationState.clip.name);
		                animation.Sample();
		        	}
	            }
	            if (this._firstPersonWeaponModel != null && !String.IsNullOrEmpty(this.GetFireBase().fireAnimation)) 
	            {
	                this._firstPersonWeaponAnimation.Rewind();
	                if (this.GetFireBase().animationMatchFireRate) {
	                    // Matching the fire rate stretches the clip to one fire interval. Example:
	                    // a 0.5 s clip with a 0.25 s fire rate plays at speed 2.
	                    this._firstPersonWeaponAnimation[this.GetFireBase().fireAnimation].speed = this._firstPersonWeaponAnimation[this.GetFireBase().fireAnimation].length / this.GetFireRate();
	                } else {
	                    this._firstPersonWeaponAnimation[this.GetFireBase().fireAnimation].speed = this.GetFireBase().animationSpeed;
	                }
	                this._firstPersonWeaponAnimation.CrossFade(this.GetFireBase().fireAnimation, 0.001f);
	                // Idle is queued behind the fire clip so the first-person rig settles back
	                // after each shot.
	                this._firstPersonWeaponAnimation.CrossFadeQueued("Idle");
	            }
	        }
	        // camera movement
	        if (this._owner is Player) {
	        	var player = this._owner as Player;
	            if (this.GetFireBase().fireViewEffect != String.Empty) {
	                player.viewEffect.Kick(this.GetFireBase().fireViewEffect);
	            }
	        }
            // Captured before the delay, so GetFireBase keeps returning this base until the shot
            // fires or StopShots clears it.
            this._pendingFireBase = this.GetFireBase();
            this._pendingFireBase.BeginDelay();
        }
    }

    [MoonSharpHidden]
    public void SetActiveAnimationState(AnimationState state) {
    	// blend out old one
		if (this._activeAnimationState != null && this._activeAnimationState != state && _activeAnimationState.enabled) {
			this._owner.GetAnimation().Blend(this._activeAnimationState.clip.name, 0f, 0f);
		}
		this._activeAnimationState = state;
		if (this._activeAnimationState.clip.wrapMode == WrapMode.Loop) {
			this._timeUntilWeaponLowered = 0.5f;
		} else {
			this._timeUntilWeaponLowered = Mathf.Max(this._activeAnimationState.length / this._activeAnimationState.speed - 0.5f, 0f);
		}
    }

    [MoonSharpHidden]
    public int GetShotsToFire() {
    	return this._shotsToFire;
    }

    [MoonSharpHidden]
    public void ModifyAmmo(int amount) {
		if (this.magazineSize > 0) {
			this.currentAmmo += amount;
			this.currentAmmo = Mathf.Clamp(this.currentAmmo, 0, this.magazineSize);
		}
    }

    [MoonSharpHidden]
    public bool CanReload() {
    	if (this._owner is Enemy) {
    		return true;
    	}
		if (this.ammo != null) {
			if (this._owner.GetAmmoCount(this.ammo) < this.ammoConversionRate) {
				return false;	
			}
		}
		return this.reloadStyle == ReloadStyle.Normal && this.currentAmmo < this.magazineSize ||
				this.reloadStyle == ReloadStyle.EmptyOnly && this.currentAmmo == 0;
    }

    [MoonSharpHidden]
    public virtual void Reload() {
        if (this.nextFire <= Time.time && this.CanReload()) {

            var reload_time = BaseEntity.EvaluateParam("[RELOAD_TIME]", this._owner, _owner.GetContextTagQuery());
            this.nextAmmoExpend = this.ammoExpendRate;
            if (this._owner.GetAnimation() != null) { 
                var animation = this._owner.GetAnimation();
                if (animation != null) {
			        if (!this._owner.IsPlayingScriptedAnimation() && this._reloadAnimationState != null) 
			        {
				        // normalizedSpeed of 1 / reload_time makes the whole clip take reload_time
				        // seconds; a 2 s reload gives 0.5.
				        this._reloadAnimationState.normalizedSpeed = 1f / reload_time;
	                    animation.Rewind(this._reloadAnimationState.clip.name);
	                    animation.CrossFade(this._reloadAnimationState.clip.name, 0.001f);
	                    this.SetActiveAnimationState(this._reloadAnimationState);
	                }
                }
            }
            if (this._firstPersonWeaponModel != null) {
                this._firstPersonWeaponAnimation.Rewind();
                this._firstPersonWeaponAnimation["Reload"].normalizedSpeed = 1f / reload_time;
                this._firstPersonWeaponAnimation.CrossFade("Reload");
                this._firstPersonWeaponAnimation.CrossFadeQueued("Idle");
            }
            var ammo_spent = this.magazineSize;
            if (this.ammo != null && !(this._owner is Enemy)) {
            	// Players with an ammo item refill as far as the pool allows. Example: magazine
            	// 30, current 10, pool 25, rate 2 gives min(20, 12) = 12 rounds, which costs 24
            	// units.
            	ammo_spent = Mathf.Min(this.magazineSize - this.currentAmmo, Mathf.FloorToInt(this._owner.GetAmmoCount(this.ammo) / this.ammoConversionRate)) * this.ammoConversionRate;
				this._owner.SpendAmmo(this.ammo.GetPrefab(), ammo_spent);
        	} else {
        		// Enemies and weapons without an ammo item refill to full without spending
        		// anything from a pool.
        		ammo_spent = (this.magazineSize - this.currentAmmo) * this.ammoConversionRate;
        	}
			this.currentAmmo += ammo_spent / ammoConversionRate;
            this.nextFire = Time.time + reload_time;
            this._allowSighting = false;

			this._owner.ResetContextTags();
        }
    }

    [MoonSharpHidden]
    public virtual int GetAmmoPoolCount() {
    	if (this.ammo != null) {
			return Mathf.FloorToInt(this._owner.GetAmmoCount(this.ammo.GetPrefab()) / this.ammoConversionRate);
    	}
    	return magazineSize;
    }

    [MoonSharpHidden]
    public void Reset() {
    	this._owner = null;
    	this._aimAnimationState = null;
    	this._secondaryAnimationState = null;
    	this._chargeAnimationState = null;
    	this._fireAnimationState = null;
    	this._reloadAnimationState = null;

		if (this._firstPersonWeaponModel != null) {
			Destroy(this._firstPersonWeaponModel);
			this._firstPersonWeaponModel = null;
        	this._firstPersonWeaponAnimation = null;
		}

		this._overrideFireBase = null;
    }

    [MoonSharpHidden]
    public void ResetAnimation() {
    	this.UpdateAimAnimation();
        if (this._firstPersonWeaponModel != null) {
            this._firstPersonWeaponAnimation.CrossFade("Idle");
        }
    }

    [MoonSharpHidden]
    public void UpdateAimAnimation() {
    	if (this._activeAnimationState != null && _activeAnimationState.enabled) {
	    	if (this._timeUntilWeaponLowered > 0f) {
		    	this._timeUntilWeaponLowered -= Time.deltaTime;
		    	if (this._timeUntilWeaponLowered <= 0f) {
				    this._owner.GetAnimation().Blend(this._activeAnimationState.clip.name, 0f, 0.5f);
				    this._timeUntilWeaponLowered = 0f;
				    this._activeAnimationState = null;
		    	}
		    }
    	} else {
    		this._timeUntilWeaponLowered = 0f;
    	}

    	if (this._owner != null && this._owner.GetAnimation() != null) { 
			if (!this._owner.IsPlayingScriptedAnimation()) {
	    	    // compute blend
	    	    if (this._secondaryDown && this._secondaryAnimationState != null) {
	    	        if (this._secondaryBlend < this._aimBlend) {
	    	            this._secondaryBlend = Mathf.MoveTowards(this._secondaryBlend, this._aimBlend, Time.deltaTime / 0.25f);
	    	        }
	    	    }
	    	    else
	    	    {
	    	        if (this._secondaryBlend > 0f) {
	    	            this._secondaryBlend = Mathf.MoveTowards(this._secondaryBlend, 0f, Time.deltaTime / 0.25f);
	    	        }

	    	    }
	    	    if (this._secondaryAnimationState != null) {
		    	    this._secondaryAnimationState.weight = this._secondaryBlend;
		            if (this._secondaryAnimationState.weight > 0f && !this._secondaryAnimationState.enabled) {
		                this._secondaryAnimationState.enabled = true;
		            } else if (this._secondaryAnimationState.weight == 0f && this._secondaryAnimationState.enabled) {
		                this._secondaryAnimationState.enabled = false;
		            }
	            }
	            if (this._aimAnimationState != null) {
			        // Example: aim blend 1 and secondary blend 0.4 give the aim pose 0.6.
			        this._aimAnimationState.weight = this._aimBlend - this._secondaryBlend;
		            if (this._aimAnimationState.weight > 0f && !this._aimAnimationState.enabled) {
		                this._aimAnimationState.enabled = true;
		            } else if (this._aimAnimationState.weight == 0f && this._aimAnimationState.enabled) {
		                this._aimAnimationState.enabled = false;
		            }
				}
	        }
	    }
    }

    [MoonSharpHidden]
    public BaseSecondaryFire GetSecondaryFire() {
    	return this._secondaryFire;
    }

    [MoonSharpHidden]
    public virtual void OnEquip(ArmedEntity owner) {
        if (this._owner != null)
        {
            this.OnUnequip(this._owner);
        }

		this._secondaryBlend = 0f;
		// Aim starts fully blended and the secondary at zero, so the weapon is raised on equip.
		this._aimBlend = 1f;

        this._muzzleName = string.Empty;
        foreach (var modification in this.GetMods()) {
        	var weapon_mod = modification as WeaponModification;
        	if (weapon_mod != null) {
        		// Each mod with a non-empty muzzle override replaces the name, so the last such
        		// mod in GetMods order decides it.
        		if (weapon_mod.muzzleOverride != string.Empty) {
        			this._muzzleName = weapon_mod.muzzleOverride;
        		}
        		if (weapon_mod.muzzleFlashOverride != null) {
        			foreach (var fire_base in this.GetComponents<FireBase>()) {
        				if (fire_base.muzzleFlash != null) {
        					// These assignments change the FireBase components themselves, so the
        					// override persists beyond this equip.
        					fire_base.muzzleFlash = weapon_mod.muzzleFlashOverride;
        				}
        			}
        		}
        		if (weapon_mod.fireOverride != null) {
        			foreach (var fire_base in this.GetComponents<FireBase>()) {
        				if (fire_base.fireSound != null) {
        					fire_base.fireSound = weapon_mod.fireOverride;
        				}
        			}
        		}
        	}
        }
        // The owner is assigned only after any old owner was released, because OnUnequip clears
        // _owner.
        this._owner = owner;

        this._secondaryAnimationState = null;
        this._aimAnimationState = null;
        this._chargeAnimationState = null;
        this._fireAnimationState = null;
        this._reloadAnimationState = null;
        if (this._owner.GetAnimation() != null) {
            this._secondaryAnimationState = (this._owner.GetAnimation() as Animation)[this.characterAnimationSuffix + " Secondary"];
	        this._aimAnimationState = (this._owner.GetAnimation() as Animation)[this.characterAnimationSuffix + " Aim"];
	        this._chargeAnimationState = (this._owner.GetAnimation() as Animation)[this.characterAnimationSuffix + " Charge"];
	        this._fireAnimationState = (this._owner.GetAnimation() as Animation)[this.characterAnimationSuffix + " Fire"];
	        this._reloadAnimationState = (this._owner.GetAnimation() as Animation)[this.characterAnimationSuffix + " Reload"];
	    }
        // set animation layer for animations that shouldn't apply to walking etc
        if (this._aimAnimationState != null) {
            // Aim and secondary sit on layer 10, below charge, fire and reload on layer 11, so
            // action clips take precedence over held poses.
            this._aimAnimationState.layer = 10;
        }
        if (this._aimAnimationState != null && this._aimAnimationState.enabled) {
			// Instead of hard-disabling this (which could cause errors if the enemy or player takes drastic actions)
			// just informm it to blend it out cleanly
            this._owner.GetAnimation().Blend(this._aimAnimationState.clip.name, 0f, 0f);
          }
        if (this._secondaryAnimationState != null && this._secondaryAnimationState.enabled) {
			// Instead of hard-disabling this (which could cause errors if the enemy or player takes drastic actions)
			// just informm it to blend it out cleanly
            this._owner.GetAnimation().Blend(this._secondaryAnimationState.clip.name, 0f, 0f);
          }
        if (this._reloadAnimationState != null && this._reloadAnimationState.enabled) {
			// Instead of hard-disabling this (which could cause errors if the enemy or player takes drastic actions)
			// just informm it to blend it out cleanly
            this._owner.GetAnimation().Blend(this._reloadAnimationState.clip.name, 0f, 0f);
          }
        if (this._fireAnimationState != null && this._fireAnimationState.enabled) {
			// Instead of hard-disabling this (which could cause errors if the enemy or player takes drastic actions)
			// just informm it to blend it out cleanly
            this._owner.GetAnimation().Blend(this._fireAnimationState.clip.name, 0f, 0f);
          }

        if (this._secondaryAnimationState != null) {
            this._secondaryAnimationState.layer = 10;
        }

        if (this._chargeAnimationState != null) {
            this._chargeAnimationState.layer = 11;
        }

        if (this._fireAnimationState != null) {
            this._fireAnimationState.layer = 11;
        }

        if (this._reloadAnimationState != null) {
            this._reloadAnimationState.layer = 11;
        }
        this._owner.UpdateMuzzle();

        if (this._secondaryFire == null) {
			this._secondaryFire = this.GetComponent<BaseSecondaryFire>();
        }
        if (this._secondaryFire != null) {
            this._secondaryFire.OnEquip(this);
        }
        
        // Third-person models are attached only when the owner has a model; mod prefabs are added
        // after the base weapon model.
        if (this.weaponModelPrefab != null && this._owner.GetModel() != null) {
            this._owner.AddWeaponModel(this.weaponModelPrefab.gameObject);

            if (this._owner is BaseCharacter) {
                ReplaceTextures((this._owner as BaseCharacter).characterModel.GetModelCombiner().GetAddedParts(this.weaponModelPrefab.gameObject));
            }

            foreach (var modification in this.GetMods()) {
            	var weapon_mod = modification as WeaponModification;
            	if (weapon_mod != null && weapon_mod.thirdPersonModelPrefab != null) {
		            this._owner.AddWeaponModel(weapon_mod.thirdPersonModelPrefab.gameObject);
            	}
            }
        }

		// A dead character gets its models and states but no animation reset and no first-person
		// setup.
		if (this._owner is BaseCharacter && !(this._owner as BaseCharacter).IsAlive()) {
			return;	
		}

        this.ResetAnimation();
		
		// NEW ANIMATION CODE BELOW
		if (this._owner is Player) 
		{
			var player = this._owner as Player;
            if (this.firstPersonWeaponAnimationPrefab != null) {
                this._firstPersonWeaponModel = GameObject.Instantiate(this.firstPersonWeaponAnimationPrefab.gameObject) as GameObject;
                
                // The container's transform is reset before the rig is parented to it, so the rig
                // starts at its local origin.
                Util.InitializeTransform(player.ironSightContainer);
                this._firstPersonWeaponModel.transform.parent = player.ironSightContainer.transform;
                    
                this._firstPersonWeaponAnimation = this._firstPersonWeaponModel.GetComponent<Animation>();
                Util.InitializeTransform(this._firstPersonWeaponModel);
                // AlwaysAnimate keeps the first-person rig animating even when its renderers are
                // culled.
                this._firstPersonWeaponAnimation.cullingType = AnimationCullingType.AlwaysAnimate;
                var rig = this._firstPersonWeaponModel.GetComponent<FirstPersonRig>();
                player.weaponRig = rig;
                if (rig != null) {
		                rig.GetComponent<AnimationEventHandler>().targetAudioSource = this._owner.weaponAudioSource;
		                rig.weaponModel = this.firstPersonWeaponModelPrefab;
		                rig.Refresh();
		                if (rig.weaponModel != null) {
		                    this.ReplaceTextures(rig.GetComponent<ModelCombiner>().GetAddedParts(rig.weaponModel));
		                }
		                foreach (var modification in this.GetMods()) {
		                	WeaponModification weapon_mod = modification as WeaponModification;
		                	if (weapon_mod != null &&
		                		weapon_mod.firstPersonModelPrefab != null) {
				                rig.AddPart(weapon_mod.firstPersonModelPrefab);
				                rig.ApplyModPositions(weapon_mod.firstPersonModelPrefab);
		                	}
		                }
		                rig.SetOwner(player);
		                // The whole rig moves to the "First Person Weapon" layer and stops casting
		                // or receiving shadows.
		                Util.SetLayerRecursively(this._firstPersonWeaponModel,  LayerMask.NameToLayer("First Person Weapon"));
		                // Disable 3rd person shadows for arms
		                foreach (Renderer r in this._firstPersonWeaponModel.GetComponentsInChildren<Renderer>(true)) {
		                    r.castShadows = false;
		                    r.receiveShadows = false;
		                }
		            }

                // With the component disabled, only the explicit Sample calls below pose the rig;
                // it is re-enabled once the iron sight has been measured.
                this._firstPersonWeaponAnimation.enabled = false;
                this._firstPersonWeaponAnimation.Play("Idle", PlayMode.StopAll);
                player.ironSightOffset = Vector3.zero;
                player.ironSightRotation = Quaternion.identity;
                Transform iron_sight = Util.FindChildByName("Iron Sight", this._firstPersonWeaponModel.transform);
                player.ironSightRatio = 0f;
                // The offset is averaged over 10 samples of Idle at normalized times 0, 0.1, …,
                // 0.9, while the rotation comes from the first sample only. Each sample takes the
                // sight's position in container space, negates it and rotates it by that rotation.
                if (iron_sight != null) {
                    // Calculate the relative offset and rotation of the iron sight relative to player.ironSightContainer
                    int count = 10;
                    for (int i = 0; i < count; i++) {
                        this._firstPersonWeaponAnimation["Idle"].normalizedTime = i * (1f / count);
                        this._firstPersonWeaponAnimation.Sample();
                        if (i == 0) {
                            player.ironSightRotation = (Quaternion.Inverse(iron_sight.transform.rotation) * player.ironSightContainer.transform.rotation);
                        }
                        player.ironSightOffset += (player.ironSightRotation * -player.ironSightContainer.transform.InverseTransformPoint(iron_sight.transform.position));
                    }
                    player.ironSightOffset /= count;
                }
                this._firstPersonWeaponAnimation.Rewind("Idle");
                this._firstPersonWeaponAnimation.Stop();
                this._firstPersonWeaponAnimation.enabled = true;
				// Taking the max means an already later nextFire is kept instead of being
				// shortened by the draw.
				this.nextFire = Mathf.Max(Time.time + this.GetDrawTime(), this.nextFire);	// prevent firing while drawing weapon
				this._allowSighting = false;
                this._firstPersonWeaponAnimation.Rewind("Draw");
                // The draw clip is stretched to the evaluated draw time, then Idle is queued
                // behind it.
                this._firstPersonWeaponAnimation["Draw"].normalizedSpeed = 1f / this.GetDrawTime();
                this._firstPersonWeaponAnimation.CrossFade("Draw", 0.001f);
                this._firstPersonWeaponAnimation.CrossFadeQueued("Idle");
            }
		}
	}
	
	[MoonSharpHidden]
	public void ReplaceTextures(List<SkinnedMeshRenderer> renderers) {
		if (this.replacementTextures.Count == 0) {
			return;
		}
		var count = 0;
		foreach (var renderer in renderers) {
			foreach (var m in renderer.materials) {
				if (count < this.replacementTextures.Count) {
					m.mainTexture = this.replacementTextures[count];
					count++;
				} else {
					return;
				}
			}
		}
	}

    [MoonSharpHidden]
    public virtual void OnUnequip(ArmedEntity owner) {
        if (this._owner != owner) {
            return;
        }
        if (this._secondaryFire != null) {
            this._secondaryFire.OnUnequip(this);
        }
        if (this.weaponModelPrefab != null) {
            this._owner.RemoveWeaponModel(this.weaponModelPrefab.gameObject);
            foreach (var modification in this.GetMods()) {
            	var weapon_mod = modification as WeaponModification;
            	if (weapon_mod != null && weapon_mod.thirdPersonModelPrefab != null) {
		            this._owner.RemoveWeaponModel(weapon_mod.thirdPersonModelPrefab.gameObject);
            	}
            }
        }
        if (this._firstPersonWeaponModel != null) {
			// Since we don't reparent anything here (anymore), this isn't strictly speaking necessary. But maybe doing it further downstream / outside this function causes issues.
            this._firstPersonWeaponModel.transform.parent = null;
            GameObject.Destroy(this._firstPersonWeaponModel.gameObject);
            this._firstPersonWeaponModel = null;
        }
        this._owner.UpdateMuzzle();

		// blend these out instead of turning them off to prevent Missing animation errors in the animation system
        if (this._aimAnimationState != null && this._aimAnimationState.enabled) {
            this._owner.GetAnimation().Blend(this._aimAnimationState.clip.name, 0f, 0f);
          }
        if (this._secondaryAnimationState != null && this._secondaryAnimationState.enabled) {
            this._owner.GetAnimation().Blend(this._secondaryAnimationState.clip.name, 0f, 0f);
          }
        if (this._reloadAnimationState != null && this._reloadAnimationState.enabled) {
            this._owner.GetAnimation().Blend(this._reloadAnimationState.clip.name, 0f, 0f);
          }
        if (this._fireAnimationState != null && this._fireAnimationState.enabled) {
            this._owner.GetAnimation().Blend(this._fireAnimationState.clip.name, 0f, 0f);
          }
        this._owner = null;
        this._currentChargeShot = null;
        this._currentCharge = 0f;
        this._shotsToFire = 0;
        this._pendingFireBase = null;
		this._triggerDown = false;
		this._secondaryDown = false;
        this._timeUntilWeaponLowered = 0f;

        this._aimAnimationState = null;
        this._secondaryAnimationState = null;
        this._chargeAnimationState = null;
        this._fireAnimationState = null;
        this._reloadAnimationState = null;
    }

    [MoonSharpHidden]
    public override void AddMod(EquipmentModification modification) {
		base.AddMod(modification);
        if (this._owner != null && this._owner.IsEquipped(this)) {
            var owner = this._owner;
            this.OnUnequip(owner);
            this.OnEquip(owner);
        }
    }

    [MoonSharpHidden]
    public void OnTriggerDown() {
		this._triggerDown = true;
    }
    
    [MoonSharpHidden]
    public void OnTriggerUp() {
		this._triggerDown = false;
    }

    [MoonSharpHidden]
    public void OnSecondaryDown() {
		this._secondaryDown = true;
    }

    [MoonSharpHidden]
    public void OnSecondaryUp() {
		this._secondaryDown = false;
    }

    [MoonSharpHidden]
    public void Fire() {
        if (this._shotsToFire <= 0 && this.nextFire <= Time.time) {
            this._shotsToFire = Mathf.Max(1, this.GetBurstCount());
            if (this.NeedsReload()) {
                this.nextFire = Time.time + 0.2f;
            } else {
                this.nextFire = Time.time + this.GetFireRate();
            }
            this.nextShot = 0f;
			this._allowSighting = true;
        }
    }

    [MoonSharpHidden]
    public int GetBurstCount() {
    	if (this._owner is Enemy) {
    		if (this.enemyBurstCountMax > this.enemyBurstCount) {
    			var ferocity = Mathf.Pow(Mathf.Clamp(UnityEngine.Random.Range(0f, 1f) + (this._owner as Enemy).ferocity, 0f, 1f), 2f);
    			return Mathf.RoundToInt(Mathf.Lerp(this.enemyBurstCount, this.enemyBurstCountMax, ferocity));
    		}
    		return this.enemyBurstCount;
    	}
        return (int)Globals.GetInstance().burstCountExpression.Evaluate(this._owner, this._owner.GetContextTagQuery());
    }

    [MoonSharpHidden]
    public float GetFireRate() {
        return Globals.GetInstance().fireRateExpression.Evaluate(this._owner, this._owner.GetContextTagQuery());
    }

    [MoonSharpHidden]
    public float GetShotRate() {
		var value = Globals.GetInstance().shotRateExpression.Evaluate(this._owner, this._owner.GetContextTagQuery());
		if (value == 0f) {
			var fire_rate = GetFireRate();
			if (this._owner is Enemy && !automatic) {
				return fire_rate + UnityEngine.Random.Range(fire_rate * 0.5f, fire_rate * 2f);
			} else {
				return GetFireRate();
			}
		}
		return value;
    }

    [MoonSharpHidden]
    public void StopShots() {
    	this._shotsToFire = 0;
    	if (this._pendingFireBase != null) {
    		this._pendingFireBase.ResetDelay();
    		this._pendingFireBase = null;
    	}
    }

	public override BaseItem.ItemSaveData SerializeData() {
		var data = new WeaponSaveData(this);
		return data;
	}

    [MoonSharpHidden]
    public ArmedEntity GetOwner() {
        return this._owner;
    }

    [MoonSharpHidden]
    public void SetOverrideFireBase(FireBase override_fire_base) {
        this._overrideFireBase = override_fire_base;
    }
    
    [MoonSharpHidden]
	public static BaseAttackableEntity ProcessHit(FireBase fire_base, WeaponClass weapon_class, string damage_expression, string force_expression, Vector3 force_direction, WeaponHit hit, ArmedEntity source, string tags = "", List<ConditionEffect> added_condition_effects = null, IKillSource kill_source = null, List<BuffAttribute> additional_buffs = null, bool ignore_material_impact = false, VariableDefinitions damage_vars = null, BaseAttackableEntity hit_target = null, bool is_health_modification_expression = false) {
		if (source == null) {
			source = null;
		}
		if (is_health_modification_expression) {
			// Negating the expression turns healing into negative damage. "15" becomes "-(15)",
			// which skips the damage and crit path and reaches ModifyHealth as +15 if the weapon
			// class keeps the sign.
			damage_expression = "-(" + damage_expression + ")";
		}
		if (hit != null && hit.source == null) {
			hit.source = source;
		}
		// Buffs are copied into a local list so limb buffs added below do not change the caller's
		// list.
		var temporary_buffs = new List<BuffAttribute>();
		if (additional_buffs != null) {
			temporary_buffs.AddRange(additional_buffs);
		}

        if (source != null && fire_base != null && fire_base.GetWeapon() != null) {
            // The source's parameters are evaluated as if wielding this fire base's weapon until
            // UnsetOverrideWeapon at the end.
            source.SetOverrideWeapon(fire_base.GetWeapon(), fire_base);
        }

		CharacterLimb limb = null;
		if (hit != null) {
			// Get entity being hit
			hit_target = hit.collider.GetComponent<BaseAttackableEntity>();
			// if not, check to see if the collider we hit has an entity as its rigidbody
			// used for weapons that hit ragdolls
			if (hit_target == null && hit.collider.attachedRigidbody != null) {
				hit_target = hit.collider.attachedRigidbody.GetComponent<BaseAttackableEntity>();
			}
			// A limb's character replaces whatever entity the collider gave, so hits on body parts
			// count against the character.
			limb = Util.FindInParent<CharacterLimb>(hit.collider.transform);
		}

		// Cache force direction
        Vector3 direction = Vector3.zero;
        if (force_direction != Vector3.zero)
        {
			// force_direction is a copy of the caller's vector, so normalizing it leaves the
			// magnitude entirely to the force expression.
			force_direction.Normalize();
			direction = force_direction;
			direction.y = 0f;
			direction.Normalize();
        }

		// Prepare tag query
		ContextTagQuery query = new ContextTagQuery();
		var additional_tags = new List<string>(tags.Split(','));
		if (source != null) {
			query.Add(source.GetTags());
		}
		query.Add(additional_tags);

		if (limb != null && limb.GetCharacter() != null) {
			hit_target = limb.GetCharacter();
		}

		bool no_impact = false, no_decal = false;

		// Mannequins take no damage and get no bullet decal.
		if (hit_target is Mannequin) {
			hit_target = null;
			no_decal = true;
		}

		// Parse attacker condition tags
		ContextTagQuery attacker_ignore_limb_query = new ContextTagQuery();
		// query holds the source's tags, the weapon class tags prefixed "attacker_" and the
		// target's tags prefixed "victim_". attacker_query views the hit from the target's side,
		// with source tags prefixed "attacker_", and goes to ApplyForce and ModifyHealth.
		// attacker_ignore_limb_query views it from the source's side and drives damage, crit and
		// limb evaluation.
		ContextTagQuery attacker_query = new ContextTagQuery();

		// Example: force_expression "2", [BULLET_FORCE] 3 and [OBLIT] 4 give (2 + 3) × 1.2 = 6.
		// This value pushes rigidbodies when there is no target; it is re-evaluated below with the
		// target tags.
		var force = BaseEntity.EvaluateParam("(" + force_expression + "+[BULLET_FORCE]) * (1 + [OBLIT] * 0.05)", source, query, ParamEvalMode.Normal, null, temporary_buffs);

		// If target is an entity, push it and damage it as appropriate
		if (hit_target != null)
		{
			var character_target = hit_target as BaseCharacter;
			// play hit sound
			if (hit != null && weapon_class != null && weapon_class.characterHitSounds.Count > 0) {
				GameSound.PlaySound(weapon_class.characterHitSounds.GetRandom(), hit.point);
			}

			if (source != null) {
				attacker_query.Add(source.GetTags(), "attacker_");
				attacker_ignore_limb_query.Add(source.GetTags());
			}
			if (weapon_class != null) {
				attacker_query.Add(weapon_class.contextTags, "attacker_");
				attacker_ignore_limb_query.Add(weapon_class.contextTags);
				query.Add(weapon_class.contextTags, "attacker_");
			}
			// copy target tags to weapon conditions, to allow playing certain "hit" animations on target
			query.Add(hit_target.GetTags(), "victim_");
			attacker_ignore_limb_query.Add(hit_target.GetTags(), "victim_");
			attacker_query.Add(hit_target.GetTags());
			query.Add(additional_tags);
			attacker_ignore_limb_query.Add(additional_tags);
			attacker_query.Add(additional_tags, "attacker_");

			// copy limb tags
			if (limb != null) {
				if (character_target != null) {
					var limb_state = character_target.GetLimbState(limb);
					if (limb_state != null) {
						temporary_buffs.AddRange(limb_state.limbDefinition.attackerBuffs);
					}
				}

				// An "ignore_limbs" tag drops the limb, so no limb tags, no limb damage and a null
				// limb in ModifyHealth; limb buffs already added stay.
				if (attacker_ignore_limb_query.HasContextTag("ignore_limbs")) {
					limb = null;
				} else {
					attacker_query.Add("hit_" + limb.limbName);
					query.Add("victim_hit_" + limb.limbName);
					attacker_ignore_limb_query.Add("victim_hit_" + limb.limbName);
				}
			}
			if (character_target != null && force_direction != Vector3.zero) {
				// A negative dot means the shot travels against the target's view, so it struck
				// the front: direction (0,0,1) on a target facing (0,0,-1) gives -1. Exactly 0
				// adds neither tag.
				var dot = Vector3.Dot(force_direction, character_target.eyes.transform.forward);
				if (dot < 0f) {
					attacker_ignore_limb_query.Add("victim_hit_front");
					attacker_query.Add("hit_front");
					query.Add("victim_hit_front");
				} else if (dot > 0f) {
					attacker_ignore_limb_query.Add("victim_hit_back");
					attacker_query.Add("hit_back");
					query.Add("victim_hit_back");
				}
			}

			// Weapon damage
			float damage = GetWeaponDamage(weapon_class, damage_expression, source, attacker_ignore_limb_query, ParamEvalMode.Normal, damage_vars, temporary_buffs);
			float final_damage = 0f;
			// Only positive damage goes through the damage-dealt expression and crits; zero or
			// negative damage is used as it is.
			if (damage > 0f) {
				// Damage treatment
				final_damage = Globals.GetInstance().damageDealtExpression.Evaluate(source, attacker_ignore_limb_query, ParamEvalMode.Normal, damage, null, temporary_buffs);
				
				// Critical attack is applied
				bool critical_hit = false;
				// Criticals apply only to conscious characters taking positive damage. A sneak
				// attack needs "sneak_attack" and "!not_sneakable" and may not target the source
				// itself; otherwise [CRITICAL_CHANCE] is rolled.
				if (hit_target is BaseCharacter && (hit_target as BaseCharacter).IsConscious() && final_damage > 0f) {
					bool sneak = false;
					if (attacker_ignore_limb_query.HasContextTag("sneak_attack") && attacker_ignore_limb_query.HasContextTag("!not_sneakable") && hit_target is BaseCharacter && hit_target != source) {
						sneak = true;
						critical_hit = true;
					} else if (UnityEngine.Random.Range(0f, 1f) <= BaseEntity.EvaluateParam("[CRITICAL_CHANCE]", source, attacker_ignore_limb_query, ParamEvalMode.Normal, null, temporary_buffs)) {
						critical_hit = true;
					}
					if (is_health_modification_expression) {
						critical_hit = false;	// Don't apply crits for meds
						sneak = false;
					}
					if (attacker_ignore_limb_query.HasContextTag("no_crits")) {
						critical_hit = false;
					}
					if (Globals.GetInstance().cutscene.IsActive()) {
						critical_hit = false;
					}
					if (critical_hit) {
						query.Add("critical_hit");
						attacker_ignore_limb_query.Add("critical_hit");
						attacker_query.Add("attacker_critical_hit");
						// A crit re-evaluates weapon damage and the dealt expression in Max mode,
						// then applies the critical-damage expression.
						final_damage = Globals.GetInstance().damageDealtExpression.Evaluate(source, attacker_ignore_limb_query, ParamEvalMode.Max, GetWeaponDamage(weapon_class, damage_expression, source, attacker_ignore_limb_query, ParamEvalMode.Max), null, temporary_buffs);
						final_damage = Globals.GetInstance().criticalDamageExpression.Evaluate(source, attacker_ignore_limb_query, ParamEvalMode.Normal, final_damage, null, temporary_buffs);
					}
					if (sneak) {
						// The sneak multiplier applies after the crit expression, so 20 crit
						// damage becomes 40.
						final_damage *= 2f;
						var hud = Globals.GetInstance().GetDungeon().hud;
						hud.AddCombatMessage("Sneak attack on " + (hit_target as BaseCharacter).characterName + "!");
						if (source is Player) {
							Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.lootSound, "notification");
							Globals.GetInstance().FreezeFrame();
						}
					} else if (critical_hit) {
						if (source is Player) {
							Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.criticalHitSound, "notification");
							Globals.GetInstance().FreezeFrame();
						}
						var hud = Globals.GetInstance().GetDungeon().hud;
						hud.AddCombatMessage("Critical attack on " + (hit_target as BaseCharacter).characterName + "!");
					}
					// A conscious character that takes positive damage always loses at least 1.
					final_damage = Mathf.Max(1f, final_damage);
				}
			} else {
				final_damage = damage;
			}

			// Add kill source as the entity who damaged the target ultimately
			if (kill_source == null && source != null) {
				kill_source = source;
			}

			// Pre-condition effects
			if (added_condition_effects != null && character_target != null) {
				foreach (var effect in added_condition_effects) {
					if (!effect.applyAfterDamage) {
						character_target.AddConditionEffect(effect, source as BaseCharacter, attacker_ignore_limb_query);
					}
				}
			}

			force = BaseEntity.EvaluateParam("(" + force_expression + "+[BULLET_FORCE]) * (1 + [OBLIT] * 0.05)", source, query, ParamEvalMode.Normal, null, temporary_buffs);
			if (hit_target != null && force * force_direction != Vector3.zero) {
				hit_target.ApplyForce(force * force_direction, attacker_query, source);
			}
			if (final_damage < 0f) {
				if (damage_vars == null) {
					damage_vars = new VariableDefinitions();
				}
				// Negative final damage heals: ModifyHealth gets the positive amount and no armor
				// variables are added.
				int damage_done = hit_target.ModifyHealth(-final_damage, source, attacker_query, attacker_ignore_limb_query, limb, hit != null ? (Vector3?)hit.point : null, weapon_class, kill_source, damage_vars);
			} else if (final_damage > 0f) {
				if (damage_vars == null) {
					damage_vars = new VariableDefinitions();
				}
				if (source != null) {
					damage_vars.AddVar("ATTACKER_ARMOR_REDUCTION", BaseEntity.EvaluateParam("[ARMOR_REDUCTION]", source, attacker_ignore_limb_query, ParamEvalMode.Normal, null, temporary_buffs));
					damage_vars.AddVar("ATTACKER_ARMOR_MULTIPLIER", BaseEntity.EvaluateParam("[ARMOR_MULTIPLIER]", source, attacker_ignore_limb_query, ParamEvalMode.Normal, null, temporary_buffs));
				} else {
					// Without a source, armor values are neutral: a reduction of 0 and a
					// multiplier of 1.
					damage_vars.AddVar("ATTACKER_ARMOR_REDUCTION", 0f);
					damage_vars.AddVar("ATTACKER_ARMOR_MULTIPLIER", 1f);
				}
				bool show_combat_wheel = false;
				// Remembers that the target was conscious before the hit, so the kill sound below
				// plays only on the hit that takes it out.
				if (character_target != null && character_target.IsConscious()) {
					show_combat_wheel = true;
					if (source is Player) {
						Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.enemyHitSound, "enemy_hit");
					}
				}
				// If there was a limb being hit, also damage the limb
				if (limb != null && character_target != null) {
					if (character_target.IsConscious() || !character_target.IsAlive()) {
						if (!character_target.ignoreLimbDamage) {
							var limb_damage_vars = new VariableDefinitions();
							limb_damage_vars.AddVar("LIMB_DAMAGE", final_damage);
							// Limb damage starts from final damage, scaled by 1 + [SHOOT] × 0.05
							// and truncated: 20 damage with SHOOT 4 gives 24. It is skipped for
							// characters that are unconscious but alive.
							character_target.ModifyLimbHealth(limb, -(int)BaseEntity.EvaluateParam("[LIMB_DAMAGE] * (1 + [SHOOT] * .05)", source, attacker_ignore_limb_query, ParamEvalMode.Normal, limb_damage_vars, temporary_buffs));
							character_target.UpdateLimb(character_target.GetLimbState(limb));
						}
					}
				}
				int health = hit_target.ModifyHealth(-final_damage, source, attacker_query, attacker_ignore_limb_query, limb, hit != null ? (Vector3?)hit.point : null, weapon_class, kill_source, damage_vars);
				if (show_combat_wheel && character_target != null && !character_target.IsConscious() && source is Player) {
					Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().GetDungeon().hud.enemyKillSound, "enemy_hit");
				}

				// Spawn some blood if necessary
				if (hit != null && character_target != null && character_target.characterRace.hitImpact != null) {
					GameObject particle_emitter = PoolManager.GetInstance().InstantiateFromPool(character_target.characterRace.hitImpact);
					character_target.characterRace.TintBlood(particle_emitter);
					particle_emitter.transform.position = hit.point;
					particle_emitter.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
					// A blood impact replaces the generic hit impact and bullet hole below.
					no_impact = true;
				}

				// Spawn a blood splatter if necessary
				if (character_target != null && hit != null) {
					RaycastHit raycast_hit;
					bool hit_surface = false;
					// The splatter surface is searched 5 units along the shot, then 5 units
					// straight down.
					if (Physics.Raycast(hit.point, force_direction, out raycast_hit, 5f, Globals.GetInstance().orbitLayerMask)) {
						hit_surface = true;
					} else if (Physics.Raycast(hit.point, Vector3.down, out raycast_hit, 5f, Globals.GetInstance().orbitLayerMask)) {
						hit_surface = true;
					}
					if (hit_surface && character_target.characterRace.bloodDecal != null) {
						GameObject blood_decal = PoolManager.GetInstance().InstantiateFromPool(character_target.characterRace.bloodDecal);
						blood_decal.GetComponent<Projector>().material = (Material)GameObject.Instantiate(blood_decal.GetComponent<Projector>().material);	// warning: new material instance every time, temporary
						blood_decal.GetComponent<Projector>().material.color = character_target.characterRace.bloodColor;
						blood_decal.transform.position = raycast_hit.point + hit.normal * 0.01f;
						blood_decal.transform.rotation = Quaternion.LookRotation(-raycast_hit.normal, UnityEngine.Random.onUnitSphere);
					}
				}
			} else if (final_damage == 0f && damage != 0f) {
				// No damage, probably resisted, so don't spawn a decal
				no_impact = true;
			}

			// Post condition effects
			if (added_condition_effects != null && character_target != null) {
				foreach (var effect in added_condition_effects) {
					if (effect.applyAfterDamage) {
						character_target.AddConditionEffect(effect, source as BaseCharacter, attacker_ignore_limb_query);
					}
				}
			}
		}

		// Push physics bodies
		if (hit != null && force != 0f && hit.collider.attachedRigidbody != null) {
			hit.collider.attachedRigidbody.WakeUp();
			hit.collider.attachedRigidbody.AddForceAtPosition(force_direction * force * 3f, hit.point, ForceMode.VelocityChange);
		}

		// Spawn a bullet hole
		if (!no_impact) {
			if (weapon_class != null) {
				GameObject bullet_hole = weapon_class.bulletHole;

				bool no_spawn = false;
				if (!ignore_material_impact && hit != null) {
					// The hit physics material can suppress decals or impacts, swap the decal and
					// add its own impact effect.
					var material_definition = Globals.GetInstance().GetMaterialDefinition(hit.collider.sharedMaterial);
					if (material_definition != null) {
						if (material_definition.noDecals) {
							no_decal = true;
						}
						if (material_definition.noWeaponHitImpact) {
							no_spawn = true;
						}
						if (material_definition.decalOverride != null) {
							bullet_hole = material_definition.decalOverride;
						}
						if (material_definition.hitImpact != null) {
							GameObject particle_emitter = PoolManager.GetInstance().InstantiateFromPool(material_definition.hitImpact);
							particle_emitter.transform.position = hit.point;
							particle_emitter.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
						}
					}
				}
				
				// spawn from pool so it can be recycled once it fades
				if (weapon_class.hitImpact != null && hit != null && !no_spawn) {
					GameObject particle_emitter = PoolManager.GetInstance().InstantiateFromPool(weapon_class.hitImpact);
					particle_emitter.transform.position = hit.point;
					particle_emitter.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
				}

				// Decals are offset 0.01 along the normal, spun by a random ±90° and parented to
				// the hit collider so they move with it.
				if (bullet_hole != null && hit != null && hit.collider.tag != "No Decal" && !no_decal) {
					GameObject bullet_decal = PoolManager.GetInstance().InstantiateFromPool(bullet_hole);
					bullet_decal.transform.position = hit.point + hit.normal * 0.01f;
					bullet_decal.transform.rotation = Quaternion.LookRotation(hit.normal, Vector3.up);
					bullet_decal.transform.Rotate(new Vector3(0f, 0f, UnityEngine.Random.Range(-90f, 90f)), Space.Self);
					bullet_decal.transform.parent = hit.collider.transform;
				}
			}
			// "OnShot" goes to the rigidbody's object when there is one, else to the collider's;
			// objects without a receiver are ignored.
			if (hit != null) {
				if (hit.collider.attachedRigidbody != null) {
					hit.collider.attachedRigidbody.WakeUp();
					hit.collider.attachedRigidbody.gameObject.SendMessage("OnShot", hit, SendMessageOptions.DontRequireReceiver);
				} else {
					hit.collider.gameObject.SendMessage("OnShot", hit, SendMessageOptions.DontRequireReceiver);
				}
			}
		}

		if (source != null) {
            source.UnsetOverrideWeapon();
        }
        return hit_target;
	}

    [MoonSharpHidden]
	public static float GetWeaponDamage(WeaponClass weapon_class, string damage_expression, IEvaluateable source, ContextTagQuery tags, ParamEvalMode mode, VariableDefinitions vars = null, List<BuffAttribute> temporary_buffs = null) {
		var final_damage_expr = BaseEntity.EvaluateParam(damage_expression, source, tags, mode, vars, temporary_buffs);
		if (weapon_class == null) {
			return final_damage_expr;
		}
		return weapon_class.damageExpressionPrefab.Evaluate(source, tags, mode, final_damage_expr, vars, temporary_buffs);
   	}

    [MoonSharpHidden]
    public int GetBaseDamage(ParamEvalMode mode) {
    	return Mathf.CeilToInt(GetWeaponDamage(this.GetPrimaryFireBase().GetWeaponClass(), this.GetPrimaryFireBase().GetDamageExpression(), this, null, mode));
    }

    [MoonSharpHidden]
    public float GetDPS(ParamEvalMode mode) {
    	var fire_rate = Globals.GetInstance().fireRateExpression.Evaluate(this, null, mode);
    	if (fire_rate == 0f) {
    		return 0f;
    	}
    	return this.GetBaseDamage(mode) / fire_rate;
    }

	/// <summary>
	/// Adds an ammo line for magazine weapons and, unless the damage expression is "0", damage and
	/// DPS lines shown as a single value or a min-max range. The primary fire base is forced
	/// briefly so the shot count reflects it; 8–12 damage with 3 pellets reads "Base Damage:
	/// 8.0-12.0x3".
	/// </summary>
	public override string GetDescription() {
		var description = base.GetDescription() + "\n\n";
		if (this.magazineSize > 0) {
			description += "Ammo: " + this.currentAmmo + "/" + this.magazineSize;
			if (this.ammo != null) {
				description += " (" + this.ammo.GetItemName() + ")";
			}
			description += "\n\n";
		}
	    if (this.GetPrimaryFireBase().GetDamageExpression() != "0") {
	        var min_dmg = this.GetBaseDamage(ParamEvalMode.Min);
	        var max_dmg = this.GetBaseDamage(ParamEvalMode.Max);
	        var suffix = String.Empty;
	        this.SetOverrideFireBase(this.GetPrimaryFireBase());
	        var multishot_count = Mathf.FloorToInt(Globals.GetInstance().shotCountExpression.Evaluate(this));
	        this.SetOverrideFireBase(null);
			if (multishot_count > 1) {
				suffix = "x" + multishot_count;
			}
	        if (min_dmg == 0f && max_dmg == 0f) {

	        } else if (min_dmg == max_dmg) {
	            description += "Base Damage: " + min_dmg.ToString("0.0") + suffix + "\n";
	        } else {
	            description += "Base Damage: " + min_dmg.ToString("0.0") + "-" + max_dmg.ToString("0.0") + suffix + "\n";
	        }
            var min_dps = this.GetDPS(ParamEvalMode.Min);
            var max_dps = this.GetDPS(ParamEvalMode.Max);
	        if (min_dps == 0f && max_dps == 0f) {

	        } else if (min_dps == max_dps) {
	            description += "DPS: " + min_dps.ToString("0.0") + suffix + "\n";
	        } else {
	            description += "DPS: " + min_dps.ToString("0.0") + "-" + max_dps.ToString("0.0") + suffix + "\n";
	        }
	    }
		return description;
	}

    [MoonSharpHidden]
	public virtual float GetSymbolValue(int attribute_index, ContextTagQuery tags, ParamEvalMode mode, List<BuffAttribute> temporary_buffs) {
		var calculation = new BuffCalculation();
		this.GetAttributeEffects (calculation, tags);
		return calculation.GetValue(null, attribute_index, tags, mode, 0f);
	}

	public override bool AffectsAttribute(int attribute_index) {
		var fire_base = this.GetFireBase();
		if (fire_base != null && fire_base.AffectsAttribute(attribute_index)) {
			return true;
		}
		// AIM_TIME always counts as affected because GetAttributeEffects always adds it.
		if (attribute_index == CharacterAttributeManager.GetInstance().GetAttributeIndex("AIM_TIME")) {
			return true;
		}
		return base.AffectsAttribute(attribute_index);
	}

	/// <summary>
	/// Adds the base effects, an AIM_TIME buff whose expression is the current aim time as text
	/// (1.5 becomes "1.5"), and the current fire base's effects. The buff object is created once
	/// and reused.
	/// </summary>
	public override void GetAttributeEffects(BuffCalculation calculation, ContextTagQuery tags) {
		base.GetAttributeEffects (calculation, tags);
        if (this._aimTimeAttribute == null) {
            this._aimTimeAttribute = new BuffAttribute();
            this._aimTimeAttribute.attributeName = "AIM_TIME";
        }
        this._aimTimeAttribute.SetExpression(this._aimTime + string.Empty);
        calculation.AddBuffAttribute(this._aimTimeAttribute, null, 1, false);
        var fire_base = this.GetFireBase();
		if (fire_base != null) {
			fire_base.GetAttributeEffects (calculation, tags);
		}
	}
    
    [MoonSharpHidden]
    public bool IsChargeable() {
        return this.chargeShots.Count > 0;
    }

    // Gets shot mode according to current charge, or the last shot mode
    [MoonSharpHidden]
    public Weapon.ChargeShot GetChargeForTime(float time) {
        if (!this.IsChargeable()) {
            return null;
        }
        Weapon.ChargeShot charge_shot = this.chargeShots[0];
        foreach (var shot in this.chargeShots)
        {
            if (this._currentCharge >= shot.chargeTime) {
                charge_shot = shot;
            } else {
                break;
            }
        }
        return charge_shot;
    }

    [MoonSharpHidden]
    public void SetCharge(float charge) {
    	this._currentCharge = charge;
    }

    [MoonSharpHidden]
    public FireBase GetFireBase() {
        if (this._overrideFireBase != null) {
            return this._overrideFireBase;
        }

        if (this._pendingFireBase != null) {
            return this._pendingFireBase;
        }

        if (this.IsChargeable()) {
            if (this._currentChargeShot != null) {
                return this._currentChargeShot.fire;
            }
            return this.chargeShots[0].fire;
        }
		if (this._fireBase == null) {
			this._fireBase = this.GetComponent<FireBase>();
		}
		return this._fireBase;
    }

    [MoonSharpHidden]
    public bool IsCharging() {
        return (this._currentCharge > 0f);
    }

	[Serializable]
    public class ChargeShot {
        public float chargeTime;
        public FireBase fire;
        public float weight = 1f;
        public bool autoFire;
        public AudioClip chargeSound;
        public bool loopSound;
        public AudioClip secondaryChargeSound;
    }
}

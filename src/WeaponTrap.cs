/*
 * Runs a tripwire trap that owns one randomly chosen weapon. It fires when its detection ray meets
 * a moving physics body or a character, or when the trap tips over. Initialize creates the audio
 * sources and the weapon. Update then sweeps the ray each frame, sizes the beam, triggers, and
 * deactivates after a single shot or once an automatic weapon runs dry. Players interact through
 * their TINKER score to disarm or spring the trap, and a deactivated trap can be unloaded for its
 * remaining ammo.
 */
using System.Collections.Generic;
using UnityEngine;

public class WeaponTrap : ArmedEntity, Interactable 
{
	public List<Weapon> weapons;
	protected Weapon _weapon;

	/// <summary>
	/// Set by Trigger and never cleared; once set, Update only watches for the point to deactivate.
	/// </summary>
	protected bool _triggered = false;
	/// <summary>
	/// Once true, Update does nothing and interaction switches to unloading ammo.
	/// </summary>
	protected bool _deactivated = false;

	protected LineRenderer _lineRenderer;

	/// <summary>
	/// Length of the detection ray, and of the drawn beam when nothing is hit.
	/// </summary>
	public float detectionDistance = 10f;

	public GameObject gunContainer;

	/// <summary>
	/// Lets serialized data stored under the name "animation" load into this field.
	/// </summary>
	[UnityEngine.Serialization.FormerlySerializedAs("animation")]
	public Animation targetAnimation;

	public GameObject muzzle;
	protected GameObject _gunModel;

	public GameObject shootOrigin;

	public List<CharacterAttribute> attributes;
	public string deactivateSkill = "TINKER";
	/// <summary>
	/// With the defaults, a TINKER score of 3 to 5 springs the trap, 6 or more disarms it, and
	/// anything lower fails.
	/// </summary>
	public int triggerLevel = 3;
	public int deactivateLevel = 6;

	public override GameObject GetModel()
	{
		return gameObject;
	}
 
	/// <summary>
	/// Creates two 3D audio sources routed to the first matching World Sounds mixer group, plus a
	/// distant source. It then finds the beam LineRenderer and instantiates one weapon picked with
	/// the dungeon random generator, parenting it to the trap and equipping it.
	/// </summary>
	public override void Initialize()
	{
		weaponAudioSource = gameObject.AddComponent<AudioSource>();
		weaponAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		weaponAudioSource.playOnAwake = false;
		weaponAudioSource.spatialBlend = 1.0f;
		
		weaponFireAudioSource = gameObject.AddComponent<AudioSource>();
		weaponFireAudioSource.outputAudioMixerGroup = Globals.GetInstance().worldSoundMixer.FindMatchingGroups("World Sounds")[0];
		weaponFireAudioSource.playOnAwake = false;
		weaponFireAudioSource.spatialBlend = 1.0f;
		
		AddDistantWeaponFireSource();

		_lineRenderer= gameObject.GetComponentInChildren<LineRenderer>();

		if(weapons != null)
		{
			_weapon = GameObject.Instantiate(Util.GetRandom<Weapon>(weapons, Globals.GetInstance().GetDungeonRandom()).gameObject).GetComponent<Weapon>();
			_weapon.transform.parent = transform;
		
			if(_weapon != null)
			{
				_weapon.OnEquip(this);
			}

			_weapon.Precache();

			// A non-automatic weapon is loaded with exactly one burst's worth of ammo.
			if(_weapon.automatic == false)
			{
				_weapon.currentAmmo = _weapon.GetBurstCount();
			}
		}
	}

	public void Update()
	{
		if(_deactivated)
			return; 

		// Nothing is detected or fired before the level starts.
		if(Globals.GetInstance().GetDungeon().IsLevelStarted() == false)  
			return; 

		RaycastHit hit;
		// The ray starts at the beam renderer's position and runs along the trap's forward axis,
		// using the bullet layer mask.
		bool hit_something = Physics.Raycast(_lineRenderer.gameObject.transform.position, transform.forward, out hit, detectionDistance, (int)Globals.GetInstance().bulletLayerMask);
		if(hit_something)
		{
			// The beam ends at the hit distance: a hit 4 units away on a 10-unit ray draws a
			// 4-unit beam.
			_lineRenderer.SetPosition(1, Vector3.forward * hit.distance);
		}
		else
		{
			_lineRenderer.SetPosition(1, Vector3.forward * detectionDistance);
		}

		if(_triggered == false)
		{
			if(_weapon != null && hit_something && hit.collider != null)
			{
				// moving physics objects set off the trap
				if(hit.collider.attachedRigidbody != null && hit.collider.attachedRigidbody.isKinematic == false
					&& hit.collider.attachedRigidbody.velocity.magnitude > 1f)
				{
					Trigger();
				}
				else if(BaseCharacter.GetCharacterFromCollider(hit.collider))
				{
					// Characters trigger the trap regardless of speed, and their onTrapTriggered
					// callback runs first if one is set.
					BaseCharacter character = BaseCharacter.GetCharacterFromCollider(hit.collider);

					if(character.onTrapTriggered != null)
					{
						character.onTrapTriggered();
					}
					
					Trigger();
				}
			}

			// trigger if we fall over
			if(Vector3.Dot(transform.up, Vector3.up) <= 0f)
				Trigger();
		}
		else
		{
			// automatics need to stop firing when out of ammo
			if(_weapon.automatic) 
			{
				// An automatic weapon keeps firing through Think until its ammo is exactly zero,
				// then releases the trigger and the trap deactivates.
				if(_weapon.currentAmmo == 0)
				{
					_weapon.OnTriggerUp();
					Deactivate();
				}
			}
			else
			{
				// A non-automatic weapon already fired once in Trigger, so the frame after
				// triggering deactivates the trap.
				Deactivate();
			}
		}

		// Think also runs in the frame that deactivates the trap; after that, Update exits early
		// and Think stops.
		_weapon.Think();
	}

	/// <summary>
	/// Only the first call has an effect, hiding the beam; later calls do nothing.
	/// </summary>
	public void Deactivate()
	{			
		if(!_deactivated)
		{
			_deactivated = true;

			if(_deactivated)
			{
				_lineRenderer.enabled = false;
			}
		}
	}

	/// <summary>
	/// Does not check _triggered or _deactivated, so OnInteract can call it directly. It plays the
	/// Spring clip when an Animation is set, pulls the trigger for automatics or fires once
	/// otherwise, and raises a danger notice at the trap's position.
	/// </summary>
	public void Trigger()
	{
		_triggered = true;

		if(targetAnimation != null)
		{
			targetAnimation.Play("Spring");
		}
	

		if(_weapon.automatic)
		{
			_weapon.OnTriggerDown();
		}
		else
		{
			_weapon.Fire();
		}

		BaseEntity.NoticeDanger(transform.position, 10f);
	}

	/// <summary>
	/// Instantiates the model under gunContainer and resets its transform. When no muzzle was
	/// assigned, the model's descendant named Muzzle becomes the point GetWeaponPoint returns.
	/// </summary>
	public override void AddWeaponModel(GameObject weapon_model)
	{
		_gunModel = GameObject.Instantiate(weapon_model);
		_gunModel.transform.parent = gunContainer.transform;

		Util.InitializeTransform(_gunModel);

		if(muzzle == null)
		{
			muzzle = Util.FindDescendent(_gunModel.transform, "Muzzle").gameObject;
		}
	}

	public override void RemoveWeaponModel(GameObject weapon_model)
	{
		
	}

	/// <summary>
	/// The first matching entry in the trap's own attributes wins; other indexes fall back to the
	/// base lookup.
	/// </summary>
	public override CharacterAttribute GetAttribute(int attribute_index)
	{
		foreach(CharacterAttribute attribute in attributes)
		{
			if(attribute.GetAttributeIndex() == attribute_index)
			{
				return attribute;
			}
		}

		return base.GetAttribute(attribute_index);
	}

	/// <summary>
	/// Expression symbols resolve through GetAttributeValue, with the symbol index used as the
	/// attribute index.
	/// </summary>
	public override float GetSymbolValue(int symbol_index, ContextTagQuery tags, ParamEvalMode mode, System.Collections.Generic.List<BuffAttribute> temporary_buffs)
	{
		return GetAttributeValue(symbol_index, tags, mode, 0f, temporary_buffs);
	}


	/// <summary>
	/// Only a new calculation is seeded with the weapon's attribute effects; a passed-in
	/// calculation just receives the temporary buffs.
	/// </summary>
	public override BuffCalculation GetBuffCalculation(ContextTagQuery tags, List<BuffAttribute> temporary_buffs = null, BuffCalculation calculation = null)
	{
		if(calculation == null)
		{
			calculation = new BuffCalculation();

			_weapon.GetAttributeEffects(calculation, tags);
		}

		calculation.SetTemporaryBuffs(tags, temporary_buffs);

		return calculation;
	}

	public string GetTrapName()
	{
		return _weapon.GetItemName() + " Trap";
	}

	/// <summary>
	/// The prompt follows the truncated TINKER score: with the defaults, a score of 5.9 counts as 5
	/// and shows Trigger. A deactivated trap always shows Unload.
	/// </summary>
	public string GetInteractText(Player player)
	{
		if(_deactivated)
			return "Unload\n" + GetTrapName();

		int tinkering = (int)player.GetAttributeValue(CharacterAttributeManager.GetInstance().GetAttributeIndex("TINKER"), 
			player.GetContextTagQuery());

		if(tinkering >= deactivateLevel)
			return "Disarm\n" + GetTrapName();

		if(tinkering >= triggerLevel)
			return "Trigger\n" + GetTrapName();

		return "Tinker\n" + GetTrapName();
	}

	public bool IsInteractable(Player player)
	{
		// Interaction is allowed only while the weapon reports zero shots to fire.
		return _weapon.GetShotsToFire() == 0;
	}

	public void OnInteract(Player player)
	{
		HUD hud = Globals.GetInstance().GetDungeon().hud;

		int tinkering = (int)player.GetAttributeValue(CharacterAttributeManager.GetInstance().GetAttributeIndex("TINKER"), 
			player.GetContextTagQuery());

		// de-activate the trap
		if(_deactivated == false)
		{
			if(tinkering >= deactivateLevel)
			{
				hud.AddCombatMessage("Disarmed " + GetTrapName() + "!");
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");

				Deactivate();
			}
			else if(tinkering >= triggerLevel)
			{
				hud.AddCombatMessage("Disarmed " + GetTrapName() + "!");
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().noticeSound, "notification");

				Trigger();
			}
			else
			{
				hud.AddCombatMessage("Your Tinkerin' score is not high enough!");
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			}
		}
		// unload ammo
		else
		{
			if(_weapon.currentAmmo > 0)
			{
				if(player.GetInventory().CanAddItem(_weapon.ammo, 1))
				{
					// Moves only as many rounds as fit: 12 loaded with room for 5 moves 5 and
					// leaves 7 for a later unload.
					int free_count = Mathf.Min(player.GetInventory().GetFreeStackCount(_weapon.ammo), _weapon.currentAmmo);

					_weapon.currentAmmo -= free_count;
					hud.AddCombatMessage("Picked up " + free_count + " " + _weapon.ammo.GetItemName() + "!");

					for(int i = 0; i < free_count; ++i)
					{
						// Rounds are added one item at a time, free_count times.
						player.GetInventory().AddItem(_weapon.ammo, true);
					}

					Globals.GetInstance().PlayGlobalSound(_weapon.ammo.GetMoveSound(), "item");
				}
				else
				{
					hud.AddCombatMessage("No room to pick up " + _weapon.ammo.GetItemName() + "!");
					Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
				}
			}
			else
			{
				hud.AddCombatMessage(GetTrapName() + " is empty!");
				Globals.GetInstance().PlayGlobalSound(Globals.GetInstance().errorSound, "notification");
			}
		}
	}

	// returns the muzzle for the weapon
	public override Vector3 GetWeaponPoint()
	{
		// Unity's object check treats an unassigned or destroyed muzzle as false, falling back to
		// the trap's position.
		if(muzzle)
			return muzzle.transform.position;

		return transform.position;
	}

	public override Vector3 GetShootOrigin()
	{
		// shootOrigin must be assigned, since hit-scan rays start from this point.
		return shootOrigin.transform.position;
	}
	
	public void OnTarget(Player player)
	{
	}

	/// <summary>
	/// Kill credit always names the trap, whatever the victim and flags.
	/// </summary>
	public override string GetKillName(IKillSource victim, bool possessive, bool victim_first)
	{
		return GetTrapName();
	}
}

/*
 * Base projectile. Initialize links it to the fire source, weapon and owner, registers a
 * dependency on the weapon and records its charge; OnDestroy unregisters. SetOwner subscribes to a
 * character owner's morph event so the owner follows the morph. The velocity methods do nothing
 * here.
 */
using UnityEngine;

public class WeaponProjectile : MonoBehaviour {
	protected Weapon _weapon;
	protected FireBase _fireBase;
	protected ArmedEntity _owner;

	public BaseDamageEffect primaryDamageEffect;

	public float chargeTime;

	public Weapon GetWeapon() { return _weapon; }
	public FireBase GetFireBase() { return _fireBase; }
	public ArmedEntity GetOwner() { return _owner; }
	public void SetOwner(ArmedEntity entity) {
		// Unsubscribes from the old owner first so its morphs no longer redirect this projectile.
		if (_owner != null && _owner is BaseCharacter) {
			(_owner as BaseCharacter).onMorph -= UpdateOwner;
		}

		_owner = entity;

		if (_owner != null && _owner is BaseCharacter) {
			(_owner as BaseCharacter).onMorph += UpdateOwner;
		}
	}

	public virtual Vector3 GetVelocity() { return Vector3.zero; }
	public virtual void SetVelocity(Vector3 velocity) { }

	public virtual void Initialize(FireBase fire_base) {
		_fireBase = fire_base;
		_weapon = fire_base.GetWeapon();
		_owner = fire_base.GetOwner();

		OwnableRigidbody ownable = GetComponent<OwnableRigidbody>();
		
		if (ownable != null) {
			ownable.SetOwner(_owner);
		}

		if (_weapon != null) {
			// Paired with UnregisterDependency in OnDestroy.
			_weapon.RegisterDependency();

			chargeTime = _weapon.firedCharge;
		}
	}

	public void OnDestroy() {
		if (_weapon != null) {
			_weapon.UnregisterDependency();
		}

		if (_owner != null && _owner is BaseCharacter) {
			(_owner as BaseCharacter).onMorph -= UpdateOwner;
		}
	}


	public void UpdateOwner(BaseCharacter target) {
		SetOwner(target);
	}

	public void Die() {
		Destroy(this.gameObject);
	}
}

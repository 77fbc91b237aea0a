/*
 * Turns a held secondary trigger into an aim or block state. Each Think call compares the trigger
 * flag with the blocking flag. On a press it plays the aim animation and adds the optional buff
 * and condition effects to the owner. On release it removes them, crossfades to idle and starts a
 * cooldown. It also pushes the weapon's next fire time forward so firing waits out the aim
 * transition, and its return value tells the caller whether primary fire may go ahead. Equip and
 * unequip clear an active block so the effects are not left on the owner.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class AimSecondaryFire : BaseSecondaryFire {
	protected bool _blocking;
	public BaseBuff addedBuff;

	public bool preventPrimary;

	protected float _aimCooldown;

	/// <summary>
	/// Lets outside code start the countdown; while it is positive, Think only counts it down and
	/// allows firing.
	/// </summary>
	public void SetCooldown(float amount) { _aimCooldown = amount; }

	public bool delayUnAim = false;

	public float aimDelay = 0.25f;
	public string aimAnimation = string.Empty;

	/// <returns>True to allow firing, false to block.</returns>
	public override bool Think() {
		// Trigger changes are ignored during the countdown, but the trigger flag persists, so a
		// press is acted on once it expires. Example: aimDelay 0.25 gives a 0.5 second countdown
		// after each release.
		if (_aimCooldown > 0) {
			_aimCooldown -= Time.deltaTime;
			return true;
		}

		// Waits out any pending fire delay, including the one set below on each aim change, so the
		// aim state cannot flip back mid transition.
		if (aimDelay > 0 && this._weapon.nextFire > Time.time) {
			return true;
		}

		// Acts only when trigger and blocking disagree, so effects are added once per press and
		// removed once per release.
		if (_triggerDown != _blocking) {
			// If the owner cannot attack or shots are still queued, blocking stays false and the
			// press is retried each frame while held.
			if (_triggerDown && _weapon.GetOwner().CanAttack() && _weapon.GetShotsToFire() == 0) {
				_blocking = true;

				if (_weapon.GetFirstPersonModel() != null && aimAnimation != string.Empty) {
					_weapon.GetFirstPersonModel().GetComponent<Animation>().Rewind(aimAnimation);
					// Speed is clip length divided by aimDelay, so the clip finishes in aimDelay
					// seconds: a 0.5 second clip with aimDelay 0.25 plays at speed 2.
					_weapon.GetFirstPersonModel().GetComponent<Animation>()[aimAnimation].speed = _weapon.GetFirstPersonModel().GetComponent<Animation>()[aimAnimation].length/aimDelay;
					_weapon.GetFirstPersonModel().GetComponent<Animation>().CrossFade(aimAnimation);
				}

				if (_weapon.GetOwner() is BaseCharacter) {
					if (addedBuff != null) {
						(_weapon.GetOwner() as BaseCharacter).AddBuff(addedBuff);
					}
					foreach (ConditionEffect effect in this.conditionEffects) {
						(_weapon.GetOwner() as BaseCharacter).AddConditionEffect(effect, _weapon.GetOwner() as BaseCharacter, null);
					}
				}
			}

			if (!_triggerDown) {
				_blocking = false;
				if (_weapon.GetFirstPersonModel() != null && aimAnimation != string.Empty) {
					_weapon.GetFirstPersonModel().GetComponent<Animation>().CrossFade("Idle", aimDelay);
				}
				if (_weapon.GetOwner() is BaseCharacter) {
					if (addedBuff != null) {
						(_weapon.GetOwner() as BaseCharacter).RemoveBuff(addedBuff);
					}
					foreach (ConditionEffect effect in this.conditionEffects) {
						(_weapon.GetOwner() as BaseCharacter).RemoveConditionEffect(effect);
					}
				}

				// Each release starts a countdown of twice aimDelay before the trigger is checked
				// again.
				_aimCooldown = aimDelay*2.0f;
			}

			if (_triggerDown || delayUnAim) {
				// Runs on a press, and on a release only when delayUnAim is set; Mathf.Max keeps
				// an already later fire time.
				_weapon.nextFire = Mathf.Max(aimDelay + Time.time, _weapon.nextFire);
			}
		}

		// Primary fire is refused only while blocking and only if preventPrimary is set.
		if (_blocking && preventPrimary) {
			return false;
		}

		return true;
	}

	public override void OnEquip(Weapon weapon) {
		base.OnEquip(weapon);
		// Runs after the base call so _weapon is the newly given weapon when the owner's effects
		// are removed.
		if (_blocking) {
			_blocking = false;
			if (_weapon.GetOwner() is BaseCharacter) {
				if (addedBuff != null) {
					(_weapon.GetOwner() as BaseCharacter).RemoveBuff(addedBuff);
				}
				foreach (ConditionEffect effect in this.conditionEffects) {
					(_weapon.GetOwner() as BaseCharacter).RemoveConditionEffect(effect);
				}
			}
		}
	}

	public override void OnUnequip(Weapon weapon) {
		base.OnUnequip(weapon);
		if (_blocking) {
			_blocking = false;
			if (_weapon.GetOwner() is BaseCharacter) {
				if (addedBuff != null) {
					(_weapon.GetOwner() as BaseCharacter).RemoveBuff(addedBuff);
				}
				foreach (ConditionEffect effect in this.conditionEffects) {
					(_weapon.GetOwner() as BaseCharacter).RemoveConditionEffect(effect);
				}
			}
		}
	}
}

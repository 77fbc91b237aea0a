/*
 * Base for secondary fire: trigger events set a flag that subclasses read in Think, and OnEquip
 * stores the weapon.
 */
using UnityEngine;

[MoonSharp.Interpreter.MoonSharpUserDataAttribute]
public class BaseSecondaryFire : MonoBehaviour {
	protected bool _triggerDown;
	protected Weapon _weapon;

	public System.Collections.Generic.List<ConditionEffect> conditionEffects;

	public void OnTriggerUp() {
		_triggerDown = false;
	}

	public void OnTriggerDown() {
		_triggerDown = true;
	}

	public virtual bool Think() {
		return true;
	}

	public virtual void OnEquip(Weapon weapon) {
		_weapon = weapon;
	}

	public virtual void OnUnequip(Weapon weapon) { }
}

/*
 * Counts age down every frame and, once it reaches zero, broadcasts Die to this object and its
 * children.
 */
using UnityEngine;

public class BreakAfterTime : MonoBehaviour {
    public float age = 1;
    public float maxAge;

    protected WeaponProjectile _projectile;
    public bool subtractChargeTime;

    public void Start() {
        _projectile = GetComponent<WeaponProjectile>();
        // With maxAge set, the lifetime is random between age and maxAge; a projectile's
        // chargeTime can then be subtracted, so 1 minus 0.3 leaves 0.7.
        if (maxAge > 0) {
            age = Random.Range(age, maxAge);
        }
        if (_projectile != null && subtractChargeTime) {
            age -= _projectile.chargeTime;
        }
    }

    public void Update() {
        age -= Time.deltaTime;
        if (age <= 0) {
            BroadcastMessage("Die");
        }
    }
}

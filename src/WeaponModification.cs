/*
 * Equipment modification that applies only to weapons; it carries model, muzzle-flash, muzzle and
 * fire-sound override values and otherwise defers to the base check.
 */
using UnityEngine;

public class WeaponModification : EquipmentModification 
{
    public GameObject firstPersonModelPrefab;
    public GameObject thirdPersonModelPrefab;
    public GameObject muzzleFlashOverride;
    public string muzzleOverride = string.Empty;
    public AudioClip fireOverride;

    public override bool CanModEquipment(BaseEquipment equipment)
    {
        if(!(equipment is Weapon))
            return false;
        
        return base.CanModEquipment(equipment);
    }

}

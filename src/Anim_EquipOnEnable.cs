/*
 * On enable, finds the target's inventory item whose prefab matches the configured item and equips
 * it.
 */
using UnityEngine;

public class Anim_EquipOnEnable : MonoBehaviour
{
    public BaseCharacter target;
    public BaseItem item;

    public void OnEnable()
    {
        BaseItem new_element = target.inventory.GetItemByPrefab(item.GetPrefab());
        target.Equip(new_element as BaseEquipment);
        // Weapons get one more step, FinalizeWeaponEquip, after the ordinary Equip call.
        if (new_element is Weapon)
        {
            target.FinalizeWeaponEquip(new_element as Weapon);
        }
    }
}

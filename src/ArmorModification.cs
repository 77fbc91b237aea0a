/*
 * A modification for armor in one slot, carrying extra model addons for male and female
 * characters.
 */
using UnityEngine;
using System.Collections.Generic;

public class ArmorModification : EquipmentModification
{
    public EquipSlot armorSlot;

    // Visual Effect - to the player
    public List<ModelAddon> maleModelAddons;
    public List<ModelAddon> femaleModelAddons;

    /// <summary>
    /// Non-armor and armor in another slot are rejected before the base class's own checks run.
    /// </summary>
    public override bool CanModEquipment(BaseEquipment equipment)
    {
        if (!(equipment is BaseArmor))
        {
            return false;
        }
        else if(equipment.equipSlot != armorSlot)
        {
            return false;
        }

        return base.CanModEquipment(equipment);
    }

    /// <summary>
    /// Female characters get the female list only when it has entries; otherwise the male list is
    /// the fallback. A new list is returned each call.
    /// </summary>
    public List<ModelAddon> GetArmorAddons(BaseCharacter character)
    {
        List<ModelAddon> addons = new List<ModelAddon>();
        if (character.female && femaleModelAddons.Count > 0)
        {
            addons.AddRange(femaleModelAddons);
        }
        else
        {
            addons.AddRange(maleModelAddons);
        }

        return addons;
    }
}
